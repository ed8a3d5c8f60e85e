// Stands in for Xamarin.Forms.Forms and Xamarin.Forms.Platform.Android.FormsAppCompatActivity (the Android
// platform of Xamarin.Forms): they hand over to the host, which sets up its headless platform when Forms.Init
// runs and shows the App given to LoadApplication.
using System;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Set by the host: installs its platform services.</summary>
        public static Action Initializing;

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Initializing?.Invoke();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Set by the host: shows the application.</summary>
        public static Action<Xamarin.Forms.Application> ApplicationLoaded;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            ApplicationLoaded?.Invoke(application);
        }
    }
}
