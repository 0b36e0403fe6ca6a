using System.Windows;

namespace bletool
{
    public partial class App : Application
    {
    }

}
