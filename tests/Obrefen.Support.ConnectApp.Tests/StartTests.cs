using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class StartTests
    {
        static (Phone Phone, Screen Screen) Start(bool tablet = false)
        {
            var phone = new Phone(tablet);
            phone.Loop.Settle();
            return (phone, new Screen(phone));
        }

        static T Read<T>(Phone phone, System.Func<T> read) => phone.Loop.Invoke(read);

        [Theory]
        [InlineData(false, typeof(PreferencesPage))]
        [InlineData(true, typeof(PreferencesPageTablet))]
        public void FirstLaunchOpensPreferencesAndALaterLaunchTheLogInPage(bool tablet, System.Type firstPage)
        {
            var (phone, screen) = Start(tablet);
            Assert.IsType(firstPage, Read(phone, Phone.CurrentPage));

            screen.Run("restart");

            Assert.IsType<LogInPage>(Read(phone, Phone.CurrentPage));
        }

        [Fact]
        public void PreferencesAreStoredAsTheCodeStoresThemAndNextOpensLogIn()
        {
            var (phone, screen) = Start();

            screen.Run("pick CountryPicker France");
            screen.Run("pick DateFormatPicker DD-MMM");
            screen.Run("pick AgentLanguagePicker English");

            Assert.Equal("France", Read(phone, () => Application.Current.Properties["selected_country"]));
            Assert.Equal("FRA", Xamarin.Essentials.Preferences.Get("DebugCountryCode", ""));
            Assert.Equal("fr-FR", Read(phone, () => Application.Current.Properties["AppLanguage"]));
            Assert.Equal("English", Read(phone, () => Application.Current.Properties["HumanLanguage"]));
            Assert.Equal("DD-MMM", Read(phone, () => Application.Current.Properties["DateFormat"]));
            Assert.True(Read(phone, () => phone.App.ShouldBeHandledByB2C()));
            Assert.Equal("fr-FR", Read(phone, () => System.Globalization.CultureInfo.CurrentUICulture.Name));

            screen.Run("tap Next");
            Assert.IsType<LogInPage>(Read(phone, Phone.CurrentPage));
        }

        [Fact]
        public void GuestOpensTheMainPageWithTheUserDataCleared()
        {
            var (phone, screen) = Start();
            screen.Run("tap Next");
            Xamarin.Essentials.Preferences.Set("GivenName", "Ana", Constants.UserLevelSettings);

            screen.Run("tap Continue as a Guest");

            Assert.IsType<MainPage>(Read(phone, Phone.CurrentPage));
            Assert.Equal("", Xamarin.Essentials.Preferences.Get("GivenName", "", Constants.UserLevelSettings));
        }
    }
}
