/*
 * Drives the started app through TestPhone to check the home page topics, the alert for an empty
 * question, per-language caching of topics, reuse of the secure token, and the routing-code flow
 * on the preferences page. The helpers read the server's request log and the static alert list
 * under a lock on each collection. Because these collections can hold entries from earlier tests
 * in the process, each test takes a count before acting and compares against it. Tests that change
 * server settings restore them in finally, so later phones see the defaults again.
 */
using System.Linq;
using Acr.UserDialogs;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Server;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class HomeAndRoutingCodeTests
    {
        /// <summary>
        /// Counts only requests whose key equals the path exactly; the lock keeps the list from
        /// changing while LINQ enumerates it.
        /// </summary>
        static int Requests(BackendServer server, string path)
        {
            lock (server.Requests)
            {
                return server.Requests.Count(r => r.Key == path);
            }
        }

        static int AlertsSoFar()
        {
            lock (UserDialogs.Alerts)
            {
                return UserDialogs.Alerts.Count;
            }
        }

        /// <summary>
        /// Returns only the alerts added after a count taken with AlertsSoFar, copied to an array
        /// inside the lock so assertions work on a fixed snapshot.
        /// </summary>
        static AlertShown[] AlertsSince(int count)
        {
            lock (UserDialogs.Alerts)
            {
                return UserDialogs.Alerts.Skip(count).ToArray();
            }
        }

        [Fact]
        public void MainPageShowsTheServersTopicsAndATopicOpensTheChatWithIt()
        {
            // AsGuest has already tapped Next and Continue as a Guest, so the main page with the
            // server's topics is showing.
            var phone = TestPhone.AsGuest();
            Assert.Contains("Label: Clear a paper jam", phone.Show());

            phone.Run("tap Order supplies");

            // Read runs the lambda on the phone's loop, so page state is read from the app's own
            // thread.
            Assert.IsType<ChatPage>(phone.Read(Phone.CurrentPage));
            Assert.Equal("Order supplies", phone.Messages().Last().Text);
        }

        [Fact]
        public void AQuestionOpensTheChatAndAnEmptyOneShowsTheAlert()
        {
            var phone = TestPhone.AsGuest();
            var alerts = AlertsSoFar();

            // With the search bar still empty, sending shows the hint alert and the user stays on
            // MainPage.
            phone.Run("tap SendIcon");
            Assert.Contains(AlertsSince(alerts), a => a.Message == "Start by typing in the search bar or Tap on one of the options below");
            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));

            // Messages() lists oldest first, so Last() is the question just typed into the
            // "Search.." entry and sent.
            phone.Run("type Search.. My printer is offline", "tap SendIcon");
            Assert.IsType<ChatPage>(phone.Read(Phone.CurrentPage));
            Assert.Equal("My printer is offline", phone.Messages().Last().Text);
        }

        [Fact]
        public void TopicsAreCachedAndFetchedAgainForAnotherLanguage()
        {
            var phone = TestPhone.AsGuest();
            var server = phone.Phone.Server;
            // The manager is created on the phone's loop, and Fetch blocks on AddDecisionTrees so
            // each fetch has finished before the request count is read.
            var manager = phone.Read(() => new HomeManager());
            DecisionTree Fetch() => phone.Read(() => manager.AddDecisionTrees()).GetAwaiter().GetResult();
            var before = Requests(server, "/api/home/decisiontrees");

            var english = Fetch();
            Fetch();
            // Two English fetches add only one request because the second is answered from the
            // cache: with before = 3 the count becomes 4, not 5.
            Assert.Equal(before + 1, Requests(server, "/api/home/decisiontrees"));
            Assert.Contains(english.DecisionTreeList, t => t.DecisionTreeValue == "Clear a paper jam");

            // Changing AppLanguage to fr-FR makes the next fetch miss the cache; it reports
            // language "fr", returns French topics and brings the count to before + 2.
            phone.Read(() => Application.Current.Properties["AppLanguage"] = "fr-FR");
            var french = Fetch();

            Assert.Equal(before + 2, Requests(server, "/api/home/decisiontrees"));
            Assert.Equal("fr", french.language);
            Assert.Contains(french.DecisionTreeList, t => t.DecisionTreeValue == "Retirer un bourrage papier");
        }

        [Fact]
        public void TheSecureTokenIsReusedWhileMoreThanThreeMinutesRemain()
        {
            var phone = new TestPhone();
            var settings = phone.Phone.Server.Settings;
            var lifetime = settings.TokenLifetimeSeconds;
            try
            {
                // A 240-second token still has four minutes left right after it is issued, which
                // is more than three, so the second call returns the same token.
                settings.TokenLifetimeSeconds = 240;
                var fourMinutes = new SecureApiTokenService();
                Assert.Equal(fourMinutes.GetAccessToken().Result, fourMinutes.GetAccessToken().Result);

                // At 180 seconds exactly three minutes remain, which is not more than three, so
                // each call gets a new token; the threshold is exclusive.
                settings.TokenLifetimeSeconds = 180;
                var threeMinutes = new SecureApiTokenService();
                Assert.NotEqual(threeMinutes.GetAccessToken().Result, threeMinutes.GetAccessToken().Result);
            }
            finally
            {
                settings.TokenLifetimeSeconds = lifetime;
            }
        }

        [Fact]
        public void ARefusedTokenShowsTheErrorAlertAndNoTopics()
        {
            // The server's client secret is changed before the phone is created, so the app's
            // token request during guest entry is refused.
            var settings = BackendServer.Start().Settings;
            var secret = settings.ClientSecret;
            try
            {
                settings.ClientSecret = "not the app's secret";
                var phone = new TestPhone();
                phone.Run("tap Next");
                // The count is taken after Next, so only alerts raised by guest entry are checked.
                var alerts = AlertsSoFar();

                phone.Run("tap Continue as a Guest");

                // A refused token still lands on MainPage, but with a "Chat Error" alert and no
                // topic labels.
                Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
                Assert.Contains(AlertsSince(alerts), a => a.Title == "Chat Error");
                Assert.DoesNotContain("Clear a paper jam", phone.Show());
            }
            finally
            {
                settings.ClientSecret = secret;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AValidRoutingCodeIsStoredAndLockedAndEditUnlocksIt(bool tablet)
        {
            // A new phone starts on the preferences page, so the routing-code controls are on
            // screen for both layouts.
            var phone = new TestPhone(tablet);

            phone.Run("check RoutingCodeCheckBox", "type RoutingCode toner", "tap Apply");

            // A valid code is stored as override_text, and the source returned for it, here
            // "Supplies", as source_override_text; the entry then shows as disabled.
            Assert.Equal("toner", phone.Read(() => Application.Current.Properties["override_text"]));
            Assert.Equal("Supplies", phone.Read(() => Application.Current.Properties["source_override_text"]));
            Assert.Contains("Entry RoutingCode: toner [] (disabled)", phone.Show());

            phone.Run("tap Edit");
            Assert.Equal("", phone.Read(() => Application.Current.Properties["override_text"]));
            // Matching up to the newline checks that no "(disabled)" suffix follows the empty
            // entry once Edit clears the stored code.
            Assert.Contains("Entry RoutingCode:  []" + System.Environment.NewLine, phone.Show());

            phone.Run("type RoutingCode toner", "tap Apply", "tap Next");
            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));

            // After guest entry, reopening Preferences from the menu shows the code still locked,
            // with the Edit button directly below it.
            phone.Run("tap Continue as a Guest", "tap stackMenuIcon", "tap Preferences");
            Assert.Contains("Entry RoutingCode: toner [] (disabled)" + System.Environment.NewLine + "Button: Edit", phone.Show());
        }

        [Fact]
        public void AnInvalidRoutingCodeShowsItsErrorAndKeepsTheUserOnPreferences()
        {
            var phone = new TestPhone();

            // "nope" is refused: the error label shows, override_text stays empty, and Next does
            // not leave Preferences.
            phone.Run("check RoutingCodeCheckBox", "type RoutingCode nope", "tap Apply", "tap Next");

            Assert.Contains("Label: This routing code is not valid.", phone.Show());
            Assert.Equal("", phone.Read(() => Application.Current.Properties["override_text"]));
            Assert.IsType<PreferencesPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void OfflineApplySendsNothing()
        {
            var phone = new TestPhone();
            var before = Requests(phone.Phone.Server, "/api/validation/routingcode");
            try
            {
                // Going offline before Apply sends no validation request and leaves the entry
                // unlocked.
                phone.Run("check RoutingCodeCheckBox", "type RoutingCode toner", "offline", "tap Apply");

                Assert.Equal(before, Requests(phone.Phone.Server, "/api/validation/routingcode"));
                Assert.DoesNotContain("(disabled)", phone.Show());
            }
            finally
            {
                // Going back online in finally keeps this phone's offline state from outlasting
                // the test.
                phone.Run("online");
            }
        }
    }
}
