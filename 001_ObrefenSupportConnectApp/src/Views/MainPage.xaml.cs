using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;
using System.Threading.Tasks;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        HomeViewModel homeViewModel;

        /// <summary>
        /// Used by the topic buttons: the button's own text becomes the first message sent to the
        /// virtual agent.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            // Set the initial keyword used in the virtual agent
            App.FirstMessage = ((Button)sender).Text;

            await homeViewModel.NavigateToChatPage();
        }

        public MainPage()
        {
            InitializeComponent();
            homeViewModel = new HomeViewModel(Navigation);
            BindingContext = homeViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            //Added to make the spinner showup on ChatPage
            var chatPageViewModel = App.Container.Resolve<ChatPageViewModel>();
            // The chat view model is resolved from the shared container, so this sets navigation
            // on the instance the chat page will use.
            chatPageViewModel.Navigation = Navigation;
        }

        /// <summary>
        /// Runs on first show and on every return to this page, so each step must tolerate
        /// repeating.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Any failure here is only reported to App Center, so the page still appears and the
            // topic load below still starts.
            try
            {
                // Setting the Top navigation Bar background color
                ((NavigationPage) Application.Current.MainPage).BarBackgroundColor = Color.Green;

                // Resetting the width to zero on Appearing page.
                homeViewModel.SetNavigationDrawerWidth(Application.Current.MainPage.Width, false);

                // Resetting Menu Item Selection.
                homeViewModel.ResetSelectedItem();

                // Used to Load User data on 1st Page, using this as this gets triggered on clicking the back button to MainPage
                homeViewModel.LoadUserData();

                if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                {
                    Analytics.TrackEvent("HomePage", new Dictionary<string, string> { { "Loaded", DateTime.Now.ToString("hh-mm-ss") } });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            homeViewModel.OnAppearing();

            // Queued on the UI thread, which the bound topic list must be set on, and not awaited,
            // so the page shows before the topic list loads; any exception thrown there is not
            // caught by the handler above.
            Device.BeginInvokeOnMainThread(async () => {
                // Decision tree call happens here.
                await homeViewModel.AddDecisionTrees();
            });
        }        
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            homeViewModel.OnDisappearing();            
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // set the visible navigation drawer width to zero when orientation changes
            homeViewModel.SetNavigationDrawerWidth(Application.Current.MainPage.Width, width > height);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so back never leaves the home page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {            
            return true;
        }
    }
}
