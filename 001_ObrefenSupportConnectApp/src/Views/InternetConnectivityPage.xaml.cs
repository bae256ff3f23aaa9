/*
 * Flags the chat view model from the app container as being on this page while the page is shown,
 * clearing the flag when it leaves, and turns the navigation bar green on appearing.
 */
using Autofac;
using Obrefen.Support.ConnectApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetConnectivityPage : ContentPage
    {

        public InternetConnectivityPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pops this page off the navigation stack without awaiting the returned task.
        /// </summary>
        public void Dismiss()
        {
            Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            var chatPageViewModel = App.Container.Resolve<ChatPageViewModel>();
            // The flag set here is reset in OnDisappearing.
            chatPageViewModel.IsInInternetConnectivityPage = true;
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.Green;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var chatPageViewModel = App.Container.Resolve<ChatPageViewModel>();
            // Clearing the flag does not restore the bar colour set in OnAppearing.
            chatPageViewModel.IsInInternetConnectivityPage = false;
        }
    }
}
