using Android.App;
using Android.Content;
using Android.OS;

namespace NORDELIX.Soft.App.Droid
{
    /// <summary>
    /// The app's start: initialises Essentials and Forms, hands the platform's SubControl to
    /// MainControl (which then fills the transport pools and starts the communication manager),
    /// and loads the App. A file handed to the running app (a VIEW intent) is opened by the App.
    /// </summary>
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private App app;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            MainControl.GetInstance().SubControl = new SubControl();

            app = new App();
            LoadApplication(app);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                app.OpenFileFromURL(intent.Data.Path);
        }
    }
}
