// Stands in for Xamarin.Essentials FileSystem, MainThread, DeviceDisplay, DeviceInfo, AppInfo and
// Platform: a phone-sized device whose data folder and main loop belong to the host.
using System;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => HostBridge.DataFolder;
    }

    public static class MainThread
    {
        public static bool IsMainThread => HostBridge.IsMainThread == null || HostBridge.IsMainThread();

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (HostBridge.Post == null)
                action();
            else
                HostBridge.Post(action);
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Width in pixels.</summary>
        public double Width { get; }

        /// <summary>Height in pixels.</summary>
        public double Height { get; }

        /// <summary>Pixels per device-independent unit.</summary>
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A portrait phone screen, 1080 x 2160 pixels at density 2.75.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2160, 2.75);

        public static bool KeepScreenOn { get; set; }
    }

    public static class DeviceInfo
    {
        /// <summary>The phone's OS version (Android 13).</summary>
        public static Version Version { get; set; } = new Version(13, 0);
    }

    public static class AppInfo
    {
        public static string PackageName => "com.nordelix.app";
    }

    public static class Platform
    {
        /// <summary>Called from the activity's OnCreate with (Activity, Bundle); nothing to set up here.</summary>
        public static void Init(object activity, object bundle)
        {
        }
    }
}
