/*
 * The main page turns on the iOS safe area before loading its XAML, and it marks itself busy while
 * a web view navigates, clearing that once navigation finishes.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VelbeVan
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            InitializeComponent();
        }

        private async void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            this.IsBusy = true;
        }

        private void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            this.IsBusy = false;
        }
    }
}
