/*
 * Reads a Bluetooth address from the command line, looks up that Bluetooth LE device and asks
 * Windows to pair with it, then ends the process with exit code 2 when the device is paired and 1
 * on the failure paths. The work starts from the window constructor on a thread-pool task.
 * Shutdown and the pairing call are sent to the UI dispatcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace bletool
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Parameters passed:
        /// 1: Bluetooth address (hexadecimal, colons allowed)
        /// 
        /// Return Codes Exits:
        /// 1: General Error / Pairing Failed
        /// 2: Device Paired
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The task is discarded so the constructor returns and the window can load; exceptions
            // from the lookup and pairing are caught inside MainFunction.
            _ = Task.Run(MainFunction);
        }

        #region Command Line Arguments

        void ExitApplication(int exitCode)
        {
            // Shutdown must run on the UI thread, and every caller here runs on the thread-pool
            // task.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.Shutdown(exitCode);
            });
        }

        #endregion

        #region Functions

        private async Task MainFunction()
        {
            // args[0] is the executable path, so the address is expected in args[1].
            string[] args = Environment.GetCommandLineArgs();
            if (!CheckInputArgument(args))
            {
                return;
            }
            ulong bluetoothAddress = ConvertToBluetoothAddress(args[1]);
            try
            {
                // Get Device
                BluetoothLEDevice device = await GetBluetoothLeDevice(bluetoothAddress);

                //Pair Device
                await Application.Current.Dispatcher.Invoke(() => PairDevice(device));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                ExitApplication(1);
            }
        }

        private bool CheckInputArgument(string[] args)
        {
            if (args.Length < 2)
            {
                ExitApplication(1);
                return false;
            }
            return true;
        }

        private async Task<BluetoothLEDevice> GetBluetoothLeDevice(ulong bluetoothAddress)
        {
            var device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);
            if (device == null)
            {
                ExitApplication(1);
            }
            return device;
        }

        private ulong ConvertToBluetoothAddress(string address)
        {
            // Colons are removed before hex parsing, so "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF"
            // and parses to 0xAABBCCDDEEFF.
            if (!ulong.TryParse(address.Replace(":", ""), System.Globalization.NumberStyles.HexNumber, null, out var result))
            {
                ExitApplication(1);
                return 0;
            }
            return result;
        }

        private async Task PairDevice(BluetoothLEDevice device)
        {
            if (device.DeviceInformation.Pairing.IsPaired)
            {
                ExitApplication(2);
                return;
            }
            var pairingResult = await device.DeviceInformation.Pairing.PairAsync();
            // AlreadyPaired counts as success, giving the same exit code as the IsPaired check
            // above.
            if (pairingResult.Status == DevicePairingResultStatus.Paired || pairingResult.Status == DevicePairingResultStatus.AlreadyPaired)
            {
                ExitApplication(2);
                return;
            }
            ExitApplication(1);
        }

        #endregion
    }
}
