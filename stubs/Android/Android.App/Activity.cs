// Stands in for Android.App.Activity (Mono.Android): the host creates the activity and calls PerformCreate,
// as Android does when it starts it.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public void PerformCreate(Android.OS.Bundle bundle)
        {
            OnCreate(bundle);
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }
}
