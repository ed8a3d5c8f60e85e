// Stands in for Android.Views.View (Mono.Android), only so that `using Android.Views;` in 002 resolves;
// 002 calls nothing of it.
namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }
}
