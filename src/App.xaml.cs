using Xamarin.Forms;
namespace VelbeVan
{
    public partial class App : Application
    {
		public App()
        {
            // MainPage is assigned once at startup; the lifecycle handlers below do nothing.
            InitializeComponent();

            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
