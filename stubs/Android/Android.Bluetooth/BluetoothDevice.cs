// Stands in for Android.Bluetooth.BluetoothDevice (Mono.Android): a bonded classic device of the host's
// setting, offering the serial port profile; its RFCOMM socket goes over TCP to the logger stand-in.
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        /// <summary>Serial Port Profile, the service a classic data logger offers.</summary>
        private const string SerialPortService = "00001101-0000-1000-8000-00805f9b34fb";

        private readonly string host;
        private readonly int port;

        internal BluetoothDevice(string name, string address, string host, int port)
        {
            Name = name;
            Address = address;
            this.host = host;
            this.port = port;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothDeviceType Type => BluetoothDeviceType.Classic;

        public ParcelUuid[] GetUuids()
        {
            return new ParcelUuid[] { new ParcelUuid(UUID.FromString(SerialPortService)) };
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(host, port);
        }

        /// <summary>A classic-only device has no GATT server: the connection attempt fails, reported through the callback.</summary>
        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            return new BluetoothGatt(callback);
        }

        // As on Android, two device objects are equal when their addresses are.
        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address?.GetHashCode() ?? 0;
    }
}
