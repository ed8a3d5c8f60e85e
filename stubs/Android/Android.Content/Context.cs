// Stands in for Android.Content.Context (Mono.Android): system services and the app's external storage
// folders. The external storage is the host's data folder (Android.App.Application.DataFolder), laid out as
// on a phone: Android/data/PACKAGE/files and Android/media/PACKAGE.
using System.IO;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == BluetoothService)
                return Android.Bluetooth.BluetoothManager.Instance;
            return null;
        }

        /// <summary>The app's folder on the primary external storage (created when missing), or its sub-folder type.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Path.Combine(Android.App.Application.StorageFolder, "Android", "data", Xamarin.Essentials.AppInfo.PackageName, "files");
            if (!string.IsNullOrEmpty(type))
                path = Path.Combine(path, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>One entry per storage volume; the host has one.</summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            return new Java.IO.File[] { GetExternalFilesDir(type) };
        }

        /// <summary>The app's media folder on each storage volume (created when missing); the host has one.</summary>
        public Java.IO.File[] GetExternalMediaDirs()
        {
            string path = Path.Combine(Android.App.Application.StorageFolder, "Android", "media", Xamarin.Essentials.AppInfo.PackageName);
            Directory.CreateDirectory(path);
            return new Java.IO.File[] { new Java.IO.File(path) };
        }
    }
}
