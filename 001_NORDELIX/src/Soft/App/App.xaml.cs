/*
 * Builds the main page inside a navigation stack at startup and passes requests to open a file
 * from a URL on to that page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Cells;

namespace NORDELIX.Soft.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public MainPage mainPage;

        public App()
        {
            InitializeComponent();

            mainPage = new MainPage();
            // The NavigationPage lets further pages be pushed over mainPage, while the field keeps
            // a typed reference used by OpenFileFromURL.
            MainPage = new NavigationPage(mainPage);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public void OpenFileFromURL(string url)
        {
            mainPage.OpenFileFromURL(url);
        }
    }
}
