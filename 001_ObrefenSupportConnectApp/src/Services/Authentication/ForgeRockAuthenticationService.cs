/*
 * Signs the user in through an OAuth2 provider configured in AppConfig, using Xamarin.Auth with
 * the platform's native login UI. LogIn builds an authenticator from the platform's client id and
 * redirect URL, hooks OnAuthCompleted and OnAuthError to it, and presents it. The provider's reply
 * arrives later through one of those handlers. On success the id token's claims become the saved
 * user and the Navigate action passed to LogIn runs; on an error or any failure the login page is
 * shown again. LogOff and ClearUserData both drop the stored user info, and LogOff also opens the
 * provider's logout URL.
 */
using Autofac;
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Plugin.Connectivity;
using Obrefen.Support.ConnectApp.Services.Helpers;
using Obrefen.Support.ConnectApp.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Obrefen.Support.ConnectApp.Services.Authentication
{
    public class ForgeRockAuthenticationService : BaseAuthenticationService, IAuthenticationService
    {
        /// <summary>
        /// Holds the authenticator of the login under way in a static property, so code outside
        /// this instance can reach it until the next LogIn replaces it.
        /// </summary>
        public class AuthenticationState
        {
            public static OAuth2Authenticator Authenticator { get; set; }
        }
        AppConfig AppConfig;
        private readonly IDependencyService _dependencyService;

        /// <summary>
        /// Uses the default wrapper for dependency resolution; the other constructor lets a
        /// different resolver be passed in.
        /// </summary>
        public ForgeRockAuthenticationService() : this(new DependencyServiceWrapper())
        {
        }

        public ForgeRockAuthenticationService(IDependencyService dependencyService)
        {
            _dependencyService = dependencyService;
            // Config is read once here, so every later login and logoff uses this snapshot.
            AppConfig = _dependencyService.Resolve<IConfigurationManager>().AppConfig;
        }

        public async Task LogIn(string country, Action action)
        {
            try
            {
                Navigate = action;
                bool isNetworkAvailable = CrossConnectivity.Current.IsConnected;
                // The account currently held is written under the app name before the network
                // check, so it is saved even when offline; the lookup below then reloads the first
                // stored account for that name into the same field.
                await SecureStorageAccountStore.SaveAsync(account, AppConfig.ForgerockConfig.AppName);

                if (isNetworkAvailable)
                {
                    string clientId = null;
                    string redirectUri = null;

                    // On a platform other than iOS or Android both values stay null, and new
                    // Uri(null) below throws, which the catch turns into an alert.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            clientId = AppConfig.ForgerockConfig.IOSClientId;
                            redirectUri = AppConfig.ForgerockConfig.IOSRedirectUrl;
                            break;
                        case Device.Android:
                            clientId = AppConfig.ForgerockConfig.AndroidClientId;
                            redirectUri = AppConfig.ForgerockConfig.AndroidRedirectUrl;
                            break;
                    }
                    var existingAccounts = await SecureStorageAccountStore.FindAccountsForServiceAsync(AppConfig.ForgerockConfig.AppName);
                    account = existingAccounts.FirstOrDefault();
                    var authenticator = new OAuth2Authenticator(
                        clientId,
                        AppConfig.ForgerockConfig.SecretKey,
                        AppConfig.ForgerockConfig.Scope,
                        new System.Uri(AppConfig.ForgerockConfig.AuthorizeUrl),
                        new System.Uri(redirectUri),
                        new System.Uri(AppConfig.ForgerockConfig.AccessTokenUrl),
                        null,
                        true);


                    authenticator.Completed += OnAuthCompleted;
                    authenticator.Error += OnAuthError;

                    AuthenticationState.Authenticator = authenticator;

                    var presenter = new OAuthLoginPresenter();
                    presenter.Login(authenticator);

                    // Set as soon as the login UI is presented, before any result arrives;
                    // ShowLogInAgain resets it to false.
                    LoginViewModel.ForgeRockLoginSuccess = true;
                }
                else
                {
                    App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
                }

            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
                System.Console.WriteLine(ex.Message);
            }
        }

        public async Task LogOff()
        {
            ClearUserInfo();
            var logoutUrl = AppConfig.ForgerockConfig.LogoutUrl;

            // Local user info is cleared before the browser opens, so if opening fails the app is
            // still signed out.
            await Browser.OpenAsync(logoutUrl, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Default,
                PreferredControlColor = Color.White,
                PreferredToolbarColor = Color.FromHex("29880F")
            });
        }

        void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                var authenticator = sender as OAuth2Authenticator;
                if (authenticator != null)
                {
                    // Unhooks both handlers so this authenticator cannot call back into the
                    // service a second time.
                    authenticator.Completed -= OnAuthCompleted;
                    authenticator.Error -= OnAuthError;
                }
                // Parses the account's text as a query string: for example
                // id_token=abc&expires_in=3600 gives {id_token: abc, expires_in: 3600}. A part
                // without '=', a repeated key or a missing id_token throws and leads to
                // ShowLogInAgain.
                var keyValues = e.Account.ToString().Split('&')
                                        .Select(value => value.Split('='))
                                        .ToDictionary(pair => pair[0], pair => pair[1]);

                var jwtToken = keyValues["id_token"];

                // Resolved through Xamarin.Forms DependencyService rather than through the wrapper
                // held by this instance.
                var authenticationService = Xamarin.Forms.DependencyService.Resolve<IAuthenticationService>();
                var claims = authenticationService.GetClaims(jwtToken, AuthMechanism.Forgerock);
                var user = authenticationService.GetUserDetails(claims, AuthMechanism.Forgerock);
                user.JwtToken = jwtToken;
                SaveUserDetails(user);
                // Runs the action passed to the last LogIn; if none was set the call throws and
                // the catch shows the login page again.
                Navigate();
            }
            catch (Exception e1)
            {
                System.Console.WriteLine(e1.Message);
                ShowLogInAgain();
            }
        }
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
            ShowLogInAgain();
        }

        /// <summary>
        /// A sign-in that was cancelled or failed is no longer under way: a new login page opens
        /// without the busy indicator, so the user can sign in again or go on as a guest.
        /// </summary>
        void ShowLogInAgain()
        {
            LoginViewModel.ForgeRockLoginSuccess = false;
            // Replacing the main page is posted to the UI thread, since the callback that leads
            // here may run on another thread.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new NavigationPage(new Views.LogInPage()));
        }

        public void ClearUserData()
        {
            // Clears only the local user info; unlike LogOff it opens no logout page.
            ClearUserInfo();
        }
    }
}
