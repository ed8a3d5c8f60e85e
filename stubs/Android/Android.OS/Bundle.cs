// Stands in for Android.OS.Bundle (Mono.Android): the saved state handed to OnCreate; the host passes none.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
