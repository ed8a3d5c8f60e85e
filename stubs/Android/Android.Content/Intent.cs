// Stands in for Android.Content.Intent (Mono.Android): what the phone hands an activity; here only a VIEW
// intent with the file to open.
namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }
    }
}
