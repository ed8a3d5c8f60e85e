// Stands in for Android starting the app: wires the phone's other stand-ins (the Android API, Xamarin.Essentials,
// SkiaSharp.Views.Forms) to this host and creates 002's MainActivity as Android would.
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace NORDELIX.Host
{
    public sealed partial class Phone
    {
        partial void InstallHooks()
        {
            Xamarin.Essentials.HostBridge.DataFolder = dataFolder;
            // On Android the app's LocalApplicationData is its own files folder, as AppDataDirectory is.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Xamarin.Essentials.HostBridge.Post = action => loop.Post(action);
            Xamarin.Essentials.HostBridge.IsMainThread = () => loop.IsMainThread;
            Xamarin.Essentials.HostBridge.PickFile = AskForFile;
            Xamarin.Essentials.HostBridge.ComposeEmail = message =>
            {
                ComposeMail(message.To, message.Subject, message.Body, message.Attachments?.Select(a => a.FullPath));
                return Task.CompletedTask;
            };
            Xamarin.Essentials.HostBridge.OpenFile = path =>
            {
                OpenFile(path);
                return Task.CompletedTask;
            };
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfo =
                new Xamarin.Essentials.DisplayInfo(HostDeviceInfo.Pixels.Width, HostDeviceInfo.Pixels.Height, HostDeviceInfo.Density);
            SKCanvasView.Density = HostDeviceInfo.Density;

            Android.App.Application.DataFolder = dataFolder;
            lock (Android.Bluetooth.BluetoothAdapter.HostDevices)
            {
                Android.Bluetooth.BluetoothAdapter.HostDevices.Clear();
                Android.Bluetooth.BluetoothAdapter.HostDevices.AddRange(btDevices);
            }
            Xamarin.Forms.Forms.Initializing = InstallPlatform;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ApplicationLoaded = ApplicationLoaded;
        }

        partial void UninstallHooks()
        {
            Xamarin.Essentials.HostBridge.Post = null;
            Xamarin.Essentials.HostBridge.IsMainThread = null;
            Xamarin.Essentials.HostBridge.PickFile = null;
            Xamarin.Essentials.HostBridge.ComposeEmail = null;
            Xamarin.Essentials.HostBridge.OpenFile = null;
            Xamarin.Forms.Forms.Initializing = null;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ApplicationLoaded = null;
        }

        NORDELIX.Soft.App.Droid.MainActivity activity;

        /// <summary>Android starts the app's activity.</summary>
        partial void Launch()
        {
            activity = new NORDELIX.Soft.App.Droid.MainActivity();
            activity.PerformCreate(null);
        }

        /// <summary>Another app hands the running app a file to view (Android's VIEW intent).</summary>
        private partial string OpenWith(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "usage: open PATH";
            var uri = Android.Net.Uri.FromFile(new Java.IO.File(path.Trim()));
            activity.PerformNewIntent(new Android.Content.Intent(Android.Content.Intent.ActionView, uri));
            return null;
        }

        private partial string SaveCanvas(View canvas, string path)
        {
            if (!(canvas is SKCanvasView view))
                return "this element is not a canvas";
            view.InvalidateSurface();
            return view.SaveAsPng(path) ? null : "the canvas has no size yet";
        }
    }
}
