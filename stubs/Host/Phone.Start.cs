// Stands in for Android starting the app: wires the phone's other stand-ins (the Android API, Xamarin.Essentials,
// SkiaSharp.Views.Forms) to this host and creates 002's MainActivity as Android would.
using System;
using System.Globalization;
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

        /// <summary>
        /// A finger on the screen: the platform part of the TouchEffect on the element or one of its parents
        /// reports the action with the location relative to that element. X and Y are given relative to the element N.
        /// </summary>
        private partial string Touch(Target t, string text)
        {
            var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || !Enum.TryParse(parts[0], true, out TouchTracking.TouchActionType type) ||
                !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ||
                !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return "usage: touch N pressed|moved|released X Y [FINGER]";
            long id = parts.Length > 3 && long.TryParse(parts[3], out var finger) ? finger : 1;
            for (Element e = t.Element; e != null; e = e.Parent)
            {
                var effect = e.Effects.OfType<TouchTracking.TouchEffect>().FirstOrDefault();
                if (effect != null)
                {
                    effect.OnTouchAction(e, new TouchTracking.TouchActionEventArgs(id, type, new Point(x, y), type != TouchTracking.TouchActionType.Released));
                    return null;
                }
                if (e is VisualElement ve)
                {
                    x += ve.X;
                    y += ve.Y;
                }
            }
            return "nothing on this element reacts to touch";
        }
    }
}
