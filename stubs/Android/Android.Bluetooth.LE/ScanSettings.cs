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

        // What the scan is asked for; the host's radio has no Low Energy devices to apply it to.
        internal ScanMode scanMode;
        internal BluetoothScanMatchMode matchMode = BluetoothScanMatchMode.Aggressive;
        internal int numOfMatches = 3;
        internal bool legacy = true;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly ScanSettings settings = new ScanSettings();

            public Builder SetScanMode(ScanMode scanMode)
            {
                settings.scanMode = scanMode;
                return this;
            }

            public Builder SetMatchMode(BluetoothScanMatchMode matchMode)
            {
                settings.matchMode = matchMode;
                return this;
            }

            public Builder SetNumOfMatches(int numOfMatches)
            {
                settings.numOfMatches = numOfMatches;
                return this;
            }

            public Builder SetLegacy(bool legacy)
            {
                settings.legacy = legacy;
                return this;
            }

            public ScanSettings Build() => settings;
        }
    }
}
