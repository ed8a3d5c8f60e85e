using Android.App;
using Android.OS;

namespace NORDELIX.Soft.App.Droid
{
    /// <summary>
    /// The app's start: initialises Essentials and Forms, hands the platform's SubControl to
    /// MainControl (which then fills the transport pools and starts the communication manager),
    /// and loads the App.
    /// </summary>
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            MainControl.GetInstance().SubControl = new SubControl();

            LoadApplication(new App());
        }
    }
}
