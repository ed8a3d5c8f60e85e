// Stands in for Android.Media.MediaScannerConnection (Mono.Android). On a phone it adds new files to the
// media index so other apps see them; the host has no media index, its files are seen as they are.
namespace Android.Media
{
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
        }

        public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }
}
