/*
 * Runs the login screen: one command signs in through the authentication service, and another
 * continues as a guest. Both commands first check connectivity and push an offline page when there
 * is none. A successful login or a guest choice replaces the app's root page with a navigation
 * page around the main page. A static flag set elsewhere lets a new login screen start with its
 * activity indicator shown. A static field keeps only the newest instance subscribed to
 * connectivity changes.
 */
using System;

using System.Windows.Input;

using Xamarin.Forms;

using Obrefen.Support.ConnectApp.Interface;

using Obrefen.Support.ConnectApp.Views;

using Plugin.Connectivity;

using Microsoft.AppCenter;

using Microsoft.AppCenter.Analytics;

using System.Collections.Generic;

using Xamarin.Essentials;

namespace Obrefen.Support.ConnectApp.ViewModels

{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IAnalyticsService analyticsService;

        private readonly IAuthenticationService authenticate;
        private readonly INavigation navigation;
        bool _activityIndicatorVisible;
        /// <summary>
        /// Static, so it is shared across all instances; the navigation-taking constructor reads it
        /// and resets it.
        /// </summary>
        private static bool _forgeRockLoginSuccess;
        /// <summary>
        /// Holds the instance whose handler is attached, so the next instance can detach it.
        /// </summary>
        private static LoginViewModel subscribed;
        /// <summary>
        /// This constructor neither subscribes to connectivity changes nor logs the screen view,
        /// and it leaves the activity indicator flag untouched.
        /// </summary>
        public LoginViewModel(IAnalyticsService analyticsService,IAuthenticationService authenticationService,INavigation navigation)
        {
            this.analyticsService = analyticsService;
            this.authenticate = authenticationService;
            this.navigation = navigation;
        }
        
        public LoginViewModel(INavigation _navigation)
        {
            analyticsService = DependencyService.Get<IAnalyticsService>();
            authenticate = DependencyService.Resolve<IAuthenticationService>();
            navigation = _navigation;
            ActivityIndicatorVisible = false;
        
            // The flag is used only once: it is cleared here, so a later login screen starts
            // without the indicator.
            if (ForgeRockLoginSuccess)
            {
                ActivityIndicatorVisible = true;
                ForgeRockLoginSuccess = false;
            }
            analyticsService.PushFirebaseScreen("login_screen");
            
            // Only the newest login screen reacts to connectivity changes; the handler of the one
            // before it is removed, so earlier instances are released.
            if (subscribed != null)
            {
                Connectivity.ConnectivityChanged -= subscribed.CheckConnectivity;
            }
            subscribed = this;
            Connectivity.ConnectivityChanged += CheckConnectivity;
        }

        //Checks whether device has internet connectivity whenever connectivity changes
        public void CheckConnectivity(object sender, ConnectivityChangedEventArgs e)
        {
            // Any state other than full internet, including limited or constrained access, pushes
            // the offline page.
            if (e.NetworkAccess != NetworkAccess.Internet)
            {
                navigation.PushAsync(new InternetConnectivityPage());
            }
        }
        public bool ActivityIndicatorVisible
        {
            get
            {
                return _activityIndicatorVisible;
            }
            set
            {
                SetProperty(ref _activityIndicatorVisible, value);
            }
        }

        public static bool ForgeRockLoginSuccess
        {
            get { return _forgeRockLoginSuccess; }
            set { _forgeRockLoginSuccess = value; }
        }
        ///Button click Command
        public ICommand LoginBtnClick
        {
            get
            {
                // A new Command is built on each read of the property.
                return new Command(LoginClickAsync);
            }
        }

        //Handle login click
        private async void LoginClickAsync(object obj)
        {
            // This check uses the Connectivity plugin rather than the Xamarin.Essentials event
            // that the constructor subscribes to.
            if (CrossConnectivity.Current.IsConnected)
            {
                ActivityIndicatorVisible = true;
                // NavigateToMainPage is passed as a callback, so the authentication service
                // decides when navigation happens. The indicator is hidden and the event is logged
                // once the returned task completes.
                await authenticate.LogIn(App.Country, NavigateToMainPage);
                ActivityIndicatorVisible = false;
                analyticsService.PushFirebaseEvent("user_login");
            }
            else
            {
                await this.navigation.PushAsync(new InternetConnectivityPage());
            }
        }

        public ICommand GuestBtnClick
        {
            get
            {
                return new Command(GuestClickAsync);
            }
        }

        //Handle guest user click
        private async void GuestClickAsync(object obj)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // These App Center events are sent only at verbose log level. The "hh-mm-ss"
                    // format is 12-hour with no AM/PM, so 14:05:09 becomes "02-05-09".
                    if(App.LogLevel == LogLevel.Verbose)
                    {
                        Analytics.TrackEvent("Guest Logged in.");
                        Analytics.TrackEvent("HomePage", new Dictionary<string, string>
                    {
                        {"Navigation Started", DateTime.Now.ToString("hh-mm-ss")}
                    });
                    }
                    analyticsService.PushFirebaseEvent("continue_as_guest");
                    // Stored user data is cleared before the root page is swapped, so the guest
                    // session starts without data from an earlier user.
                    authenticate.ClearUserData();
                    // Replacing MainPage discards the login page's navigation stack.
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                }
                else
                {
                    await this.navigation.PushAsync(new InternetConnectivityPage());
                }
                
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        private void NavigateToMainPage()
        {
            MainPage mainPage = new MainPage();
            Application.Current.MainPage = new NavigationPage(mainPage);
        }
        private void NavigateToLogin()
        {
            Application.Current.MainPage = new LogInPage();
        }
    }
}
