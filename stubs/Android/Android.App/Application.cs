// Stands in for Android.App.Application (Mono.Android): the application context. DataFolder is set by the
// host; the external storage folders of Context lie under it.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private static Application instance;

        /// <summary>The host's data folder; when unset the Essentials data folder is used.</summary>
        public static string DataFolder { get; set; }

        internal static string StorageFolder => DataFolder ?? Xamarin.Essentials.HostBridge.DataFolder;

        public static Android.Content.Context Context => instance ??= new Application();
    }
}
