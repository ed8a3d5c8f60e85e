// Stands in for Android.OS.Build and BuildVersionCodes (Mono.Android): the OS level of the phone the host
// imitates (Android 13, API 33, matching Xamarin.Essentials.DeviceInfo.Version of the stand-in).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}
