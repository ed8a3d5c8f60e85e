// Stands in for Android.Net.Uri (Mono.Android): a file:// URI of a file on the host's file system.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private Uri(string path)
        {
            Path = path;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri(file.AbsolutePath);

        /// <summary>The decoded path part.</summary>
        public string Path { get; }

        public override string ToString() => "file://" + Path;
    }
}
