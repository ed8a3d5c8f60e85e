// Stands in for Android.Widget.Toast (Mono.Android), only so that `using Android.Widget;` in 002 resolves;
// 002 calls nothing of it.
namespace Android.Widget
{
    public class Toast : Java.Lang.Object
    {
    }
}
