// Stands in for the enums of Android.Bluetooth (Mono.Android) that 002 uses; values as on Android.
namespace Android.Bluetooth
{
    public enum State
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connected = 2
    }

    public enum ProfileType
    {
        Gatt = 7
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum BluetoothDeviceType
    {
        Classic = 1,
        Le = 2,
        Dual = 3
    }
}
