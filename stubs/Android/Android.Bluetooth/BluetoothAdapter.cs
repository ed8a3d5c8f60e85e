// Stands in for Android.Bluetooth.BluetoothAdapter (Mono.Android): the phone's radio, always present and
// switched on. Its bonded devices are the host's setting HostDevices (name, address, and where the logger
// stand-in listens); an RFCOMM socket to one of them is a TCP connection to that host and port.
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.LE;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>Set by the host from its options.</summary>
        public static List<(string Name, string Address, string Host, int Port)> HostDevices = new List<(string Name, string Address, string Host, int Port)>();

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        private readonly BluetoothLeScanner leScanner = new BluetoothLeScanner();

        private BluetoothAdapter()
        {
        }

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (HostDevices)
                    return HostDevices.Select(d => new BluetoothDevice(d.Name, d.Address, d.Host, d.Port)).ToList();
            }
        }

        public BluetoothLeScanner BluetoothLeScanner => leScanner;

        public bool CancelDiscovery()
        {
            return true;
        }

        /// <summary>The bonded device with this address (letters in either case), or null.</summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return BondedDevices.FirstOrDefault(d => string.Compare(d.Address, address, true) == 0);
        }
    }
}
