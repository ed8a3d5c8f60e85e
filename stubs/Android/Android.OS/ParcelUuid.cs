// Stands in for Android.OS.ParcelUuid (Mono.Android): a service UUID of a Bluetooth device.
namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        private readonly Java.Util.UUID uuid;

        public ParcelUuid(Java.Util.UUID uuid)
        {
            this.uuid = uuid;
        }

        public override string ToString() => uuid.ToString();
    }
}
