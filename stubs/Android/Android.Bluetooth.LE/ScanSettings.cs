// Stands in for Android.Bluetooth.LE.ScanSettings and its Builder, and the scan enums (Mono.Android); values
// as on Android.
namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        LowLatency = 2
    }

    public enum BluetoothScanMatchMode
    {
        Aggressive = 1,
        Sticky = 2
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        private ScanSettings()
        {
        }

        // The host's radio has no Low Energy devices, so what the scan is asked for is not kept.
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetScanMode(ScanMode scanMode) => this;

            public Builder SetMatchMode(BluetoothScanMatchMode matchMode) => this;

            public Builder SetNumOfMatches(int numOfMatches) => this;

            public Builder SetLegacy(bool legacy) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }
}
