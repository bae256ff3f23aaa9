/*
 * Builds the app's startup state and picks the first page to show. The constructor runs a fixed
 * sequence: it starts App Center, registers services, reads the device locale, builds an Autofac
 * container of single instances, requests an access token, ensures a stored language, chooses an
 * authentication service, and then resolves the first screen. Settings are kept in
 * Application.Current.Properties under "AppLanguage" and "first_login". Later steps depend on
 * earlier ones, so the order of calls matters.
 */
using Autofac;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.Services.Authentication;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using System.Globalization;
using Acr.UserDialogs;
using System.Linq;

namespace Obrefen.Support.ConnectApp
{
    public partial class App : Application
    {
        public static string User { get; set; } = "Me";
        public static string Country { get; set; }
        public static string FirstMessage { get; set; }

        /// <summary>
        /// Static so pages can resolve the shared instances registered in the constructor; it stays
        /// null until the container is built.
        /// </summary>
        public static IContainer Container { get; set; }

        /// <summary>
        /// Filled by SetLocalization from the platform locale manager.
        /// </summary>
        private LocaleInfo currentLocale;
        public static Microsoft.AppCenter.LogLevel LogLevel { get; set; } = Microsoft.AppCenter.LogLevel.Error;
        public static IUserDialogs Dialogs { get; set; } = UserDialogs.Instance;

        public App()
        {
            InitializeComponent();
            // Enables App Center analytics and crash reporting before any TrackEvent call in
            // SetAuthenticationService.
            AppCenter.Start("ios={ios-app-secret};android={android-app-secret}", typeof(Analytics), typeof(Crashes));
            RegisterServices();
            SetLocalization();

            var builder = new ContainerBuilder();
            // RegisterInstance makes every Resolve of these types return the same object created
            // here.
            builder.RegisterInstance(new ChatPageViewModel());
            builder.RegisterInstance(new SelectedCountry());
            builder.RegisterInstance(new TwilioChatSvc() as ITwilioChatSvc);
            builder.RegisterInstance(new UserInfoService() as IUserInfo);

            Container = builder.Build();

            DependencyService.Register<ISecureTokenService, SecureApiTokenService>();

            // The result of this call is not used here.
            DependencyService.Resolve<ISecureTokenService>().GetAccessToken();

            // This has to run after Container is built, because it resolves SelectedCountry from
            // it.
            SetLanguagePreference();

            // The authentication service has to be registered before ResolveFirstScreen, which
            // resolves IAuthenticationService to check the session.
            SetAuthenticationService();
            ResolveFirstScreen();

            // Load the culture info here, so that it can be used throughout the app
            LoadCurrentCulture();
        }
        /// <summary>
        /// Expects "AppLanguage" to be present, and SetLanguagePreference guarantees it;
        /// Constants.GuestName reads AppResources.Guest only after Culture is set, so it gets the
        /// translated text.
        /// </summary>
        private void LoadCurrentCulture()
        {
            AppResources.Culture = new CultureInfo(Application.Current.Properties["AppLanguage"].ToString());
            // Now update the culture in the Localize Interface
            DependencyService.Get<ILocalize>().SetLocale(AppResources.Culture);
            // Commit/Save the Current Properties
            Application.Current.SavePropertiesAsync();

            // Reset the Translator so that the language preferences is reflected in all pages
            Translator.Instance.Invalidate();
            // Set the Constant GuestName with Culture
            Constants.GuestName = AppResources.Guest;

        }
        private void ResolveFirstScreen()
        {
            // Only the presence of the key matters, so any later launch takes the session branch
            // whatever value is stored.
            if (!Application.Current.Properties.ContainsKey("first_login"))
            {
                Application.Current.Properties["first_login"] = "true";
                Application.Current.SavePropertiesAsync();
                
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    MainPage = new NavigationPage(new PreferencesPageTablet());
                }
                else
                {
                    MainPage = new NavigationPage(new PreferencesPage());
                }
                // Returning here leaves "first_login" at "true" on the first launch; the next
                // launch overwrites it with "false".
                return;
            }
            else
            {
                // The result is null if no service resolves, and that case goes to the login page
                // just as an invalid session does.
                var isValidSession = DependencyService.Resolve<IAuthenticationService>()?.IsValidSession();
                if (isValidSession == true)
                {
                    MainPage = new NavigationPage(new MainPage());
                }
                else if (isValidSession == false)
                {
                    MainPage = new NavigationPage(new LogInPage());
                }
                else
                {
                    MainPage = new NavigationPage(new LogInPage());
                }
            }
            Application.Current.Properties["first_login"] = "false";
            Application.Current.SavePropertiesAsync();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
        }

        private void RegisterServices()
        {
            DependencyService.Register<IConfigurationManager, ConfigrationManager>();
        }

        private void SetLanguagePreference()
        {
            if (!Application.Current.Properties.ContainsKey("AppLanguage"))
            {
                // Figure out the appropriate language
                var cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                // Falls back to "en-US" only if the culture's string is null.
                Application.Current.Properties["AppLanguage"] = cultureInfo.ToString() ?? "en-US";

                Application.Current.SavePropertiesAsync(); // Commit the changes
            }
            // This is set on every launch, whatever the stored language is.
            Container.Resolve<SelectedCountry>().Country = "United States";
        }

        private void SetLocalization()
        {
            var localeManager = DependencyService.Get<ILocaleManager>();

            currentLocale = localeManager.GetCurrentLocale();

            // A locale code of "us", for example, becomes "US".
            Country = currentLocale.CountryCode.ToUpper();

            // On the first launch the key is missing, so the culture is applied later by
            // LoadCurrentCulture.
            if (Application.Current.Properties.ContainsKey("AppLanguage"))
            {
                AppResources.Culture = new CultureInfo(Application.Current.Properties["AppLanguage"].ToString());
            }
        }

        public void SetAuthenticationService()
        {
            // The last registration decides which service Resolve returns in ResolveFirstScreen.
            if (ShouldBeHandledByB2C())
            {
                Analytics.TrackEvent("B2C Authentication.", null);
                DependencyService.Register<IAuthenticationService, B2CAuthenticationService>();
            }
            else
            {
                Analytics.TrackEvent("ForgeRock Authentication.", null);
                DependencyService.Register<IAuthenticationService, ForgeRockAuthenticationService>();
            }
        }

        public bool ShouldBeHandledByB2C()
        {
            // Compares the stored "DebugCountryCode" preference, which defaults to empty, with the
            // dictionary keys and ignores case. If a key is "DE" and the stored value is "de", the
            // match is "DE" and the result is true. With no match, FirstOrDefault gives null and
            // the result is false.
            return !string.IsNullOrEmpty(BaseAuthenticationService.B2CCountriesDictionary.Keys.FirstOrDefault(p => string.Equals(p, Preferences.Get("DebugCountryCode", "")
                                            , System.StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}
