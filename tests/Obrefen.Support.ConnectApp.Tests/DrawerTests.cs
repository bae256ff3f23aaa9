/*
 * Checks the side drawer and the pages it opens on a simulated phone. The tests cover each item's
 * page, closing by a tap outside, the stored preferences and the How to Use carousel indicator.
 * They also cover the privacy policy address for the app language and the return from the offline
 * page. The stackBlur area in the screen dump shows that the drawer is open and disappears when it
 * closes.
 */
using System.Linq;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.UserControls;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class DrawerTests
    {
        [Theory]
        [InlineData("Home", typeof(MainPage))]
        [InlineData("Preferences", typeof(PreferencesPage))]
        [InlineData("How to Use", typeof(HowToUsePage))]
        [InlineData("About", typeof(AboutPage))]
        public void EachDrawerItemOpensItsPageAndTheDrawerCloses(string item, System.Type page)
        {
            var phone = TestPhone.AsGuest();

            phone.Run("tap HamburgerMenuIcon");
            Assert.Contains("Area stackBlur", phone.Show());
            phone.Run("tap " + item);

            // Each item must open its own page, and back must return to the main page with the
            // drawer closed.
            Assert.IsType(page, phone.Read(Phone.CurrentPage));
            phone.Run("back");
            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
            Assert.DoesNotContain("Area stackBlur", phone.Show());
        }

        [Fact]
        public void ATapOutsideClosesTheDrawerAndPreferencesShowTheStoredChoices()
        {
            // A tablet phone opens the tablet preferences page. The country picked before
            // continuing as a guest is shown there with the guest name.
            var phone = new TestPhone(tablet: true);
            phone.Run("pick CountryPicker Spain", "tap Next", "tap Continue as a Guest", "tap HamburgerMenuIcon", "tap stackBlur");
            Assert.DoesNotContain("Area stackBlur", phone.Show());

            phone.Run("tap HamburgerMenuIcon", "tap Preferences");

            Assert.IsType<PreferencesPageTablet>(phone.Read(Phone.CurrentPage));
            Assert.Contains("Picker CountryPicker: Spain", phone.Show());
            Assert.Contains("Label nameText: Guest User", phone.Show());
        }

        [Fact]
        public void TheCarouselIndicatorFollowsTheSlide()
        {
            var phone = TestPhone.AsGuest();
            // Two left swipes move the carousel from slide 1 to slide 3, so the third of five dots
            // is the selected image.
            phone.Run("tap HamburgerMenuIcon", "tap How to Use", "swipe left", "swipe left");

            // The dots are read from the page's stack layout, each as the file name of its image
            // source.
            var dots = phone.Read(() => ((StackLayout)((ContentPage)Phone.CurrentPage()).Content).Children.OfType<CarouselIndicator>().Single()
                .Children.Select(d => ((FileImageSource)((Image)d).Source).File).ToArray());

            Assert.Equal(new[] { "UnselectedCircle.png", "UnselectedCircle.png", "SelectedCircle.png", "UnselectedCircle.png", "UnselectedCircle.png" }, dots);
            Assert.Contains("Carousel: 3 of 5", phone.Show());
        }

        [Theory]
        [InlineData("English", "https://www.connect-vendor.example/en-us/about/privacy-policy")]
        [InlineData("Français", "https://www.connect-vendor.example/fr-fr/about/privacy-policy")]
        public void PrivacyPolicyOpensTheAddressForTheAppLanguage(string language, string address)
        {
            var phone = new TestPhone();
            // The address opened depends on the language picked at start; Browser.Opened is locked
            // while it is read.
            phone.Run("pick LanguagePicker " + language, "tap Next", "tap Continue as a Guest", "tap HamburgerMenuIcon", "tap About");

            phone.Run("tap Privacy Policy");

            lock (Browser.Opened)
            {
                Assert.Equal(address, Browser.Opened.Last());
            }
        }

        [Fact]
        public void OfflineThenOnlineOnTheMainPageLeavesTheUserThere()
        {
            var phone = TestPhone.AsGuest();

            // Going offline shows the connectivity page. Network access is set to Local before
            // going online, and the user still returns to the main page.
            phone.Run("offline");
            Assert.IsType<InternetConnectivityPage>(phone.Read(Phone.CurrentPage));
            phone.Read(() => Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Local);

            phone.Run("online");
            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
        }
    }
}
