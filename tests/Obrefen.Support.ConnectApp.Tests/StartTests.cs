/*
 * Checks app start: the first launch opens the preferences page for the device type and a later
 * launch opens login. It also checks that the preference pickers store their choices in the places
 * the app reads them, and that entering as a guest clears saved user data. "restart" relaunches
 * the app on the same phone, so what the first launch stored decides which page opens second.
 */
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(false, typeof(PreferencesPage))]
        [InlineData(true, typeof(PreferencesPageTablet))]
        public void FirstLaunchOpensPreferencesAndALaterLaunchTheLogInPage(bool tablet, System.Type firstPage)
        {
            var phone = new TestPhone(tablet);
            Assert.IsType(firstPage, phone.Read(Phone.CurrentPage));

            phone.Run("restart");

            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void PreferencesAreStoredAsTheCodeStoresThemAndNextOpensLogIn()
        {
            var phone = new TestPhone();

            // Picking France stores the country name, FRA as DebugCountryCode, fr-FR as
            // AppLanguage and as the UI culture, and makes ShouldBeHandledByB2C return true;
            // English is stored as HumanLanguage.
            phone.Run("pick CountryPicker France", "pick DateFormatPicker DD-MMM", "pick AgentLanguagePicker English");

            Assert.Equal("France", phone.Read(() => Application.Current.Properties["selected_country"]));
            Assert.Equal("FRA", Xamarin.Essentials.Preferences.Get("DebugCountryCode", ""));
            Assert.Equal("fr-FR", phone.Read(() => Application.Current.Properties["AppLanguage"]));
            Assert.Equal("English", phone.Read(() => Application.Current.Properties["HumanLanguage"]));
            Assert.Equal("DD-MMM", phone.Read(() => Application.Current.Properties["DateFormat"]));
            Assert.True(phone.Read(() => phone.Phone.App.ShouldBeHandledByB2C()));
            Assert.Equal("fr-FR", phone.Read(() => System.Globalization.CultureInfo.CurrentUICulture.Name));

            phone.Run("tap Next");
            Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void GuestOpensTheMainPageWithTheUserDataCleared()
        {
            var phone = new TestPhone();
            phone.Run("tap Next");
            // A given name is saved after Next, so the test can show that Continue as a Guest
            // clears it.
            Xamarin.Essentials.Preferences.Set("GivenName", "Ana", Constants.UserLevelSettings);

            phone.Run("tap Continue as a Guest");

            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
            Assert.Equal("", Xamarin.Essentials.Preferences.Get("GivenName", "", Constants.UserLevelSettings));
        }
    }
}
