// Stands in for Android.Bluetooth.BluetoothManager (Mono.Android), the "bluetooth" system service: its
// adapter, and the GATT devices connected to the phone (none: the host's devices are classic ones).
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        private BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            return new List<BluetoothDevice>();
        }
    }
}
