// Stands in for Android.App.Activity (Mono.Android): the host creates the activity and calls PerformCreate,
// as Android does when it starts it, and PerformNewIntent when it hands the running activity an intent.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public void PerformCreate(Android.OS.Bundle bundle)
        {
            OnCreate(bundle);
        }

        public void PerformNewIntent(Android.Content.Intent intent)
        {
            OnNewIntent(intent);
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }
    }
}
