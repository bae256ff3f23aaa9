/*
 * Backs the About screen. It builds a version label, opens the privacy policy in the system
 * browser, and pushes a legal-text details page onto the navigation stack it was given. The
 * one-argument constructor chains to the two-argument one, which sets the title and navigation and
 * resolves a localization service. Only after that does it add the version label, so the
 * two-argument path leaves the label unset.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private readonly IDependencyService _dependencyService;
        private ILocalize _localizeSerivce;
        string appVersionLabel;

        public ICommand GoToLegalCommand
        {
            // Each read of this property creates a new Command that wraps the async handler.
            get { return new Command(async () => await OnGoToLegalCommand()); }
        }

        public ICommand GoToPrivacyPolicyCommand
        {
            get { return new Command(async () => await OnGoToPrivacyPolicyCommand()); }
        }

        public string AppVersionLabel
        {
            get { return appVersionLabel; }
            set { SetProperty(ref appVersionLabel, value); }
        }

        INavigation _navigation { get; }

        public AboutViewModel(INavigation navigation)
            : this(navigation, new DependencyServiceWrapper())
        {
            // The chained constructor has already run, so Title and _navigation are set first. For
            // example, resource text "Version" and current version "1.2" give "Version 1.2".
            AppVersionLabel = $"{AppResources.Version} {VersionTracking.CurrentVersion}";
        }

        public AboutViewModel(INavigation navigation, IDependencyService dependencyService)
        {
            _dependencyService = dependencyService;
            Title = AppResources.AboutMenu;
            _navigation = navigation;
            _localizeSerivce = _dependencyService.Resolve<ILocalize>();
        }

        public async Task OnGoToPrivacyPolicyCommand()
        {
            // The indexer throws if the key was never stored. The value is lowercased into the
            // path, so "EN" becomes "en".
            var language = Xamarin.Forms.Application.Current.Properties["AppLanguage"];
            string url = $"https://www.connect-vendor.example/{language.ToString().ToLower()}/about/privacy-policy";
            var opts = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredControlColor = Xamarin.Forms.Color.White,
                PreferredToolbarColor = Xamarin.Forms.Color.FromHex("29880F"),
            };

            await Browser.OpenAsync(url, opts);
        }

        public async Task OnGoToLegalCommand()
        {
            // Android gets its own text, and every other platform, not only iOS, gets the iOS
            // text.
            string text = Device.RuntimePlatform == Device.Android ? AppResources.TermsOfUseLegalTextAndroid : AppResources.TermsOfUseLegalTextiOS;

            var viewmodel = new AboutDetailsViewModel
            {
                Title = AppResources.Legal,
                Content = text
            };

            // The pushed page binds to a fresh view model, so none of this view model's state is
            // shared with it.
            await _navigation.PushAsync(new AboutDetailsPage
            {
                BindingContext = viewmodel
            });
        }
    }
}
