/*
 * Exercises sign-in from the login page against the test backend: saving the user's profile,
 * keeping the session across restarts, falling back to login for an expired or refused session,
 * the error path of the other sign-in route when another country is picked, and logging out from
 * the drawer. SignedIn taps Next on preferences and then Sign in on the login page. Stored reads
 * the user-level preference store where the profile is saved.
 */
using System.Linq;
using Acr.UserDialogs;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Server;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// The empty default makes a missing key read as "", so a cleared profile and one never
        /// saved look the same.
        /// </summary>
        static string Stored(string key) => Preferences.Get(key, "", Constants.UserLevelSettings);

        static TestPhone SignedIn()
        {
            var phone = new TestPhone();
            phone.Run("tap Next", "tap Sign in");
            return phone;
        }

        [Fact]
        public void ForgeRockSignInSavesTheUserAndOpensTheGreetedMainPageAlsoAfterARestart()
        {
            // The saved given name appears in the greeting, and after a restart the stored session
            // skips the login page.
            var phone = SignedIn();

            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
            Assert.Equal("Ana", Stored("GivenName"));
            Assert.Equal("ana.ruiz@example.com", Stored("Email"));
            Assert.Contains("Label: Hi, What Can I Help You With?, Ana!", phone.Show());

            phone.Run("restart");
            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void AnExpiredSessionStartsAtTheLogInPage()
        {
            var phone = SignedIn();
            // Builds an unsigned token whose only claim is exp, a value this test treats as long
            // past; storing it as JwtToken replaces the live session, so the restart falls back to
            // login.
            var expired = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(
                claims: new[] { new System.Security.Claims.Claim("exp", "1000000000") }));
            Preferences.Set("JwtToken", expired, Constants.UserLevelSettings);

            phone.Run("restart");

            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void ARefusedSignInLeavesTheLogInPage()
        {
            var signIn = BackendServer.Start().Settings.SignIn;
            var secret = signIn.ClientSecret;
            try
            {
                // The sign-in client secret on the server no longer matches the app's, so sign-in
                // fails: the phone stays on login and no given name is saved.
                signIn.ClientSecret = "not the app's secret";
                var phone = SignedIn();

                Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
                Assert.Equal("", Stored("GivenName"));

                // No sign-in is under way any more, so the next login screen is not busy.
                phone.Run("restart");
                Assert.DoesNotContain("ActivityIndicator", phone.Show());
            }
            finally
            {
                signIn.ClientSecret = secret;
            }
        }

        [Fact]
        public void AzureB2CShowsItsErrorAlertOnAPhoneWithoutAWebView()
        {
            var phone = new TestPhone();
            // With Germany picked, sign-in takes the other route, which on this phone without a
            // web view ends on the login page with an "Alert" alert.
            phone.Run("pick CountryPicker Germany", "tap Next");
            int alerts;
            lock (UserDialogs.Alerts)
            {
                alerts = UserDialogs.Alerts.Count;
            }

            phone.Run("tap Sign in");

            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
            lock (UserDialogs.Alerts)
            {
                Assert.Contains(UserDialogs.Alerts.Skip(alerts), a => a.Title == "Alert");
            }
        }

        [Fact]
        public void LogOutFromTheDrawerClearsTheUserAndOpensAUsableLogInPage()
        {
            var phone = SignedIn();
            int opened;
            // Opened browser URLs are counted before logout, so the check can require exactly one
            // new URL, the logout endpoint.
            lock (Browser.Opened)
            {
                opened = Browser.Opened.Count;
            }

            phone.Run("tap HamburgerMenuIcon", "tap Sign out");

            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
            // After logout the app's root is a NavigationPage holding the login page, not the
            // signed-in main page.
            Assert.IsType<NavigationPage>(phone.Read(() => Application.Current.MainPage));
            Assert.Equal("", Stored("GivenName"));
            lock (Browser.Opened)
            {
                Assert.Equal("http://127.0.0.1:5150/oauth2/logout", Browser.Opened.Skip(opened).Single());
            }

            // Tapping Sign in while offline opens the connectivity page, which shows the new login
            // page responds to taps.
            phone.Run("offline", "tap Sign in", "online");
            Assert.IsType<InternetConnectivityPage>(phone.Read(Phone.CurrentPage));
        }
    }
}
