/*
 * Signs a user in through Azure AD B2C with MSAL, builds a user from the ID token's claims, saves
 * it, and then runs a navigation callback supplied by the caller. LogIn first asks for a token
 * silently for the first cached account. When MSAL demands a prompt, it falls back to an
 * interactive embedded web view. An MSAL error carrying one specific code switches to the
 * reset-password flow. The MSAL client and UiParent are static, so all instances share them, and
 * UiParent must be set before any interactive call. LogOff clears the saved user and empties
 * MSAL's account cache, while ClearUserData clears only the saved user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Autofac;
using Microsoft.Identity.Client;
using Plugin.Connectivity;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Services.Authentication
{
    public class B2CAuthenticationService : BaseAuthenticationService, IAuthenticationService
    {
        /// <summary>
        /// Window or activity handed to MSAL for interactive prompts in LogIn and OnForgotPassword;
        /// being static, it must be set before any instance needs a prompt.
        /// </summary>
        public static object UiParent { get; set; }
        /// <summary>
        /// Shared by every instance; each constructor call builds a new client and replaces the one
        /// held before.
        /// </summary>
        private static IPublicClientApplication PCA;
        public static string[] Scopes { get; set; } = { "" };
        private AppConfig AppConfig;
        public B2CAuthenticationService()
        {
            AppConfig = DependencyService.Resolve<IConfigurationManager>().AppConfig;
            // Client id, sign-in authority and redirect URI come from the resolved AppConfig; the
            // keychain group sets the iOS keychain access group MSAL uses for its token cache.
            PCA = PublicClientApplicationBuilder.Create(AppConfig.B2CConfig.ClientID)
                .WithB2CAuthority(AppConfig.B2CConfig.AuthoritySiginPolicy)
                .WithRedirectUri(AppConfig.B2CConfig.RedirectUrl)
                .WithIosKeychainSecurityGroup("com.obrefen.support.connect.isupport")
                .Build();
        }
        public async Task LogIn(string country, Action action)
        {
            try
            {
                // Stored before the connectivity check, but it is only invoked after a user has
                // been saved.
                Navigate = action;
                if (CrossConnectivity.Current.IsConnected)
                {
                    AuthenticationResult authResult = null;
                    var accounts = await PCA.GetAccountsAsync();
                    try
                    {
                        var firstAccount = accounts.FirstOrDefault();

                        // With no cached account, firstAccount is null and MSAL throws
                        // MsalUiRequiredException, which sends the flow to the interactive prompt
                        // below.
                        authResult = await PCA.AcquireTokenSilent(Scopes, firstAccount)
                        .ExecuteAsync();
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        System.Console.WriteLine("MsalUiRequiredException");
                        System.Console.WriteLine(ex.Message);
                        System.Console.WriteLine(ex.StackTrace);
                        authResult = await PCA.AcquireTokenInteractive(Scopes).WithParentActivityOrWindow(UiParent).WithUseEmbeddedWebView(true).ExecuteAsync();
                    }
                    // A result without an ID token ends the call quietly: no user is saved and
                    // Navigate is not run.
                    if (authResult.IdToken != null)
                    {
                        List<System.Security.Claims.Claim> claims = GetClaims(authResult.IdToken, AuthMechanism.AzureB2C);
                        User user = GetUserDetails(claims, AuthMechanism.AzureB2C);
                        user.JwtToken = authResult.IdToken;
                        SaveUserDetails(user);
                        await Task.Delay(200);
                        Navigate();
                    }
                }
                else
                {
                    App.Container.Resolve<Obrefen.Support.ConnectApp.ViewModels.ChatPageViewModel>().DisplayGenericError();
                }
            }
            catch (MsalException ex)
            {
                // Failures from both the silent and the interactive token calls land here; a
                // message holding this code starts the reset-password flow instead of showing an
                // alert.
                if (ex.Message != null && ex.Message.Contains("AADB2C90118"))
                {
                    await OnForgotPassword();
                }

                // A prompt closed by the user (error code authentication_canceled) shows no alert,
                // and neither does the reset-password case handled above.
                if (ex.ErrorCode != "authentication_canceled" && !ex.Message.Contains("AADB2C90118"))
                {
                    await UserDialogs.Instance.AlertAsync("Exception message: " + ex.Message, "Alert");
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
            }
        }

        public async Task LogOff()
        {
            ClearUserInfo();
            var accounts = await PCA.GetAccountsAsync();
            // Removes one account at a time and re-reads the cache until it comes back empty.
            while (accounts.Any())
            {
                await PCA.RemoveAsync(accounts.FirstOrDefault());
                accounts = await PCA.GetAccountsAsync();
            }
        }

        /// <summary>
        /// Runs the interactive flow against the reset-password authority. The token it returns is
        /// discarded and any MsalException is swallowed, so this call never signs the user in or
        /// navigates.
        /// </summary>
        private async Task OnForgotPassword()
        {
            try
            {
                await PCA.AcquireTokenInteractive(Scopes).WithParentActivityOrWindow(UiParent).WithUseEmbeddedWebView(true).WithB2CAuthority(AppConfig.B2CConfig.ResetPasswordPolicy).ExecuteAsync();
            }
            catch (MsalException)
            {
            }
        }

        /// <summary>
        /// Unlike LogOff, this leaves MSAL's cached accounts in place, so a later LogIn can still
        /// get a token silently.
        /// </summary>
        public void ClearUserData()
        {
            ClearUserInfo();
        }
    }
}
