// Stands in for Android.Bluetooth.LE.BluetoothLeScanner and ScanCallback, ScanResult, ScanFilter (Mono.Android).
// The host's devices are classic ones and none advertises over Low Energy, so a scan runs without results
// until it is stopped.
namespace Android.Bluetooth.LE
{
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }

        public void StartScan(System.Collections.Generic.IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
        }

        public void StopScan(ScanCallback callback)
        {
        }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        public BluetoothDevice Device { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode)
        {
        }

        public virtual void OnScanResult([Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
        }
    }
}
