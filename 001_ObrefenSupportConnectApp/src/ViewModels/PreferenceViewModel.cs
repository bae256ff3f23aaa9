/*
 * Backs the preferences screen of a Xamarin.Forms app. It binds the country, app language,
 * human-agent language, date format, virtual-agent environment and a routing code, and keeps each
 * choice in Application.Current.Properties or Xamarin.Essentials Preferences. The navigation
 * constructor loads everything in a fixed order: country first, because the human-agent language
 * filter reads selectedCountry, and the human-language selection last, because it reads the
 * filtered HumanLanguage list. The load methods write backing fields directly, so no save logic
 * runs while the screen is built. Selection setters save at once, and a country change also resets
 * both language choices.
 */
using Autofac;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Config;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class PreferenceViewModel : BaseViewModel
    {
        private IList<string> language;
        private IList<string> humanLanguage;
        /// <summary>
        /// Holds the stored "first_login" text; the constructor compares it with "true" and
        /// "false".
        /// </summary>
        public string firstTimeLogin;
        private INavigation navigation;
        private IAnalyticsService analyticsService;
        /// <summary>
        /// Maps each country display name to its region code, parsed from the configured
        /// "Name-Code" entries by LoadCountry and read back by SavePreferredCountry.
        /// </summary>
        private Dictionary<string, string> CountryCodes = new Dictionary<string, string>();

        public HumanAgentLanguageList HumanAgentLanguageList { get; set; }
        public IList<string> Language
        {
            get => language;
            private set
            {
                language = value;
            }
        }

        /// <summary>
        /// The picker shows display names such as "Français", and SavePreferedLanguage turns the
        /// name into a culture code. Assigning the same value again saves nothing.
        /// </summary>
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                if (selectedLanguage != value)
                {
                    SetProperty(ref selectedLanguage, value);
                    SavePreferedLanguage(selectedLanguage);
                }

            }
        }
        public IList<string> HumanLanguage
        {
            get => humanLanguage;
            set
            {
                if (humanLanguage != value)
                {
                    SetProperty(ref humanLanguage, value);
                }

            }
        }
        public IList<SupportedLanguage> SupportedHumanLanguage
        {
            get => supportedHumanLanguage; set => SetProperty(ref supportedHumanLanguage, value);
        }
        public string SelectedHumanLanguage
        {
            get { return selectedHumanLanguage; }
            // A null assignment is ignored, so the stored HumanLanguage entry is never set to
            // null.
            set
            {
                if (value != null)
                {
                    SetProperty(ref selectedHumanLanguage, value);
                    SavePreferedHumanLanguage(selectedHumanLanguage);
                    OnPropertyChanged(nameof(SelectedHumanLanguage));
                }

            }
        }

        private IList<SupportedLanguage> supportedHumanLanguage;
        public bool ShowApplyBtn { get; set; } = true;
        private string selectedHumanLanguage;
        private bool isErrorMessageVisible;
        public bool IsErrorMessageVisible
        {
            get
            {
                return isErrorMessageVisible;
            }
            set
            {
                SetProperty(ref isErrorMessageVisible, value);
            }
        }


        private IList<string> dateformat;
        private IList<string> country;
        private IList<string> virtualAgentEnvironment;
        public IList<string> DateFormat
        {
            get => dateformat;
            private set
            {
                dateformat = value;
            }
        }
        public IList<string> Country
        {
            get => country;
            private set
            {
                country = value;
            }
        }
        public IList<string> VirtualAgentEnvironment
        {
            get => virtualAgentEnvironment;
            private set
            {
                virtualAgentEnvironment = value;
            }
        }

        public string SelectedVAE
        {
            get { return selectedVAE; }
            set
            {
                if (selectedVAE != value)
                {
                    SetProperty(ref selectedVAE, value);
                    VirtualAgentEnvironmentSelected();
                }
            }
        }
        /// <summary>
        /// SetProperty runs first so that BindHumanLanguages filters by the new country. A country
        /// change then resets the human-agent language to the country's priority-1 entry and sets
        /// the app language too.
        /// </summary>
        public string SelectedCountry
        {
            get { return selectedCountry; }
            set
            {
                if (selectedCountry != value)
                {
                    SetProperty(ref selectedCountry, value);
                    SavePreferredCountry(selectedCountry);
                    BindHumanLanguages(true);
                }
            }
        }
        string selectedLanguage = "";
        string selectedVAE = "";
        string selectedCountry = "";
        public string SelectedDateFormat
        {
            get { return selectedDateformat; }
            set
            {
                if (selectedDateformat != value)
                {
                    SetProperty(ref selectedDateformat, value);
                    SavePreferedDateFormat(selectedDateformat);
                }

            }
        }

        string selectedDateformat = "";
        string initial = "";
        string userName = "";
        string emailId = "";
        public string Initial
        {
            get { return initial; }
            set
            {
                SetProperty(ref initial, value);
            }
        }
        public string UserName
        {
            get { return userName; }
            set
            {
                SetProperty(ref userName, value);
            }
        }
        public string EmailId
        {
            get { return emailId; }
            set
            {
                SetProperty(ref emailId, value);
            }
        }

        string routingCodeValidationError = "";
        public string RoutingCodeValidationError
        {
            get
            {
                return routingCodeValidationError;
            }
            set
            {
                SetProperty(ref routingCodeValidationError, value);
                OnPropertyChanged(nameof(RoutingCodeValidationError));
            }
        }
        private bool _isInvalidRoutingErrorVisibile = false;
        public bool isInvalidRoutingErrorVisibile
        {
            get
            {
                return _isInvalidRoutingErrorVisibile;
            }
            set
            {
                SetProperty(ref _isInvalidRoutingErrorVisibile, value);
                OnPropertyChanged(nameof(isInvalidRoutingErrorVisibile));
            }
        }
        string routingCode = "";

        /// <summary>
        /// Null is ignored, so the entry text never becomes null; clearing it uses an empty string.
        /// </summary>
        public string RoutingCode
        {
            get
            {
                return routingCode;
            }
            set
            {
                if (value != null)
                {
                    SetProperty(ref routingCode, value);
                    OnPropertyChanged(nameof(RoutingCode));
                }
            }
        }
        private bool _isCodeEntryEnabled = true;
        public bool isCodeEntryEnabled
        {
            get
            {
                return _isCodeEntryEnabled;
            }
            set
            {
                SetProperty(ref _isCodeEntryEnabled, value);
                OnPropertyChanged(nameof(isCodeEntryEnabled));
            }
        }
        private bool _isApplyVisible;
        public bool isApplyVisible
        {
            get
            {
                return _isApplyVisible;
            }
            set
            {
                SetProperty(ref _isApplyVisible, value);
                OnPropertyChanged(nameof(isApplyVisible));
            }
        }

        private bool _isEditVisible;
        public bool isEditVisible
        {
            get
            {
                return _isEditVisible;
            }
            set
            {
                SetProperty(ref _isEditVisible, value);
                OnPropertyChanged(nameof(isEditVisible));
            }
        }

        private Color _backGroundColor;
        public Color backGroundColor
        {
            get
            {
                return _backGroundColor;
            }
            set
            {
                SetProperty(ref _backGroundColor, value);
                OnPropertyChanged(nameof(backGroundColor));
            }
        }

        private bool _isRoutingCodeChecked;
        public bool isRoutingCodeChecked
        {
            get
            {
                return _isRoutingCodeChecked;
            }
            set
            {
                SetProperty(ref _isRoutingCodeChecked, value);
                OnPropertyChanged(nameof(isRoutingCodeChecked));
            }
        }

        private bool _isRoutingErrorVisibile;
        public bool isRoutingErrorVisibile
        {
            get
            {
                return _isRoutingErrorVisibile;
            }
            set
            {
                SetProperty(ref _isRoutingErrorVisibile, value);
                OnPropertyChanged(nameof(isRoutingErrorVisibile));
            }
        }
        private bool _navButton;
        public bool navButton
        {
            get
            {
                return _navButton;
            }
            set
            {
                SetProperty(ref _navButton, value);
                OnPropertyChanged(nameof(navButton));
            }
        }
        private bool _isRoutingCodeLabel;
        public bool isRoutingCodeLabel
        {
            get
            {
                return _isRoutingCodeLabel;
            }
            set
            {
                SetProperty(ref _isRoutingCodeLabel, value);
                OnPropertyChanged(nameof(isRoutingCodeLabel));
            }
        }
        private bool _isRoutingCodeEntry;
        public bool isRoutingCodeEntry
        {
            get
            {
                return _isRoutingCodeEntry;
            }
            set
            {
                SetProperty(ref _isRoutingCodeEntry, value);
                OnPropertyChanged(nameof(isRoutingCodeEntry));
            }
        }

        private bool _isRoutingCodeInfoIcon = true;
        public bool isRoutingCodeInfoIcon
        {
            get
            {
                return _isRoutingCodeInfoIcon;
            }
            set
            {
                SetProperty(ref _isRoutingCodeInfoIcon, value);
                OnPropertyChanged(nameof(isRoutingCodeInfoIcon));
            }
        }


        public PreferenceViewModel()
        {

        }
        /// <summary>
        /// Precondition: "first_login" must already be in Application.Current.Properties, or the
        /// indexer throws. The Load calls depend on each other's fields, so their order matters.
        /// User details load only when first_login is exactly "false". The analytics service is
        /// assigned last; this works because none of the load steps goes through a setter that
        /// pushes analytics.
        /// </summary>
        public PreferenceViewModel(INavigation _navigation)
        {
            firstTimeLogin = Application.Current.Properties["first_login"].ToString();
            navigation = _navigation;
            LoadCountry();
            LoadVACEEnv();
            LoadSelectedLanguage();
            LoadDateInfo();
            LoadHumanLanguages();
            LoadHumanLanguageInfo();
            if (firstTimeLogin.Equals("false"))
            {
                LoadUserData();
            }

            analyticsService = DependencyService.Get<IAnalyticsService>();

            analyticsService.PushFirebaseScreen("preferences_screen");

        }

        /// <summary>
        /// Writes the current language, country and human-agent language again on leaving the
        /// screen. The language save also re-localizes, reloads user data and pushes analytics
        /// events each time. SetAuthenticationService then runs with those saved values in place.
        /// </summary>
        public void OnDisappearing()
        {
            SavePreferedLanguage(SelectedLanguage);
            SavePreferredCountry(SelectedCountry);
            SavePreferedHumanLanguage(SelectedHumanLanguage);
            App appInstance = (App)Application.Current;
            appInstance.SetAuthenticationService();
        }

        /// <summary>
        /// Sends the entered code to IUserInfo.IsValidOverrideText with an empty second argument.
        /// source_override_text is stored from the response whether the code is valid or not.
        /// </summary>
        private async Task ValidateRoutingCode()
        {
            try
            {
                var responseModel = await App.Container.Resolve<IUserInfo>().IsValidOverrideText(RoutingCode, string.Empty);
                // Valid code: it is saved as override_text, the entry is locked with a grey
                // background, Edit replaces Apply, and navButton is enabled.
                if (responseModel.IsOverrideValid)
                {
                    Application.Current.Properties["override_text"] = RoutingCode;
                    Application.Current.Properties["source_override_text"] = responseModel.SourceOverrideString;
                    await Application.Current.SavePropertiesAsync();
                    isEditVisible = true;
                    isApplyVisible = false;
                    isCodeEntryEnabled = false;
                    backGroundColor = Color.FromRgb(240, 237, 237);
                    isRoutingCodeChecked = true;
                    navButton = true;
                    isRoutingErrorVisibile = false;
                    isInvalidRoutingErrorVisibile = false;
                }
                else
                {
                    // Invalid code: the stored override and the entry are cleared, the
                    // invalid-code message is shown, and navButton is disabled.
                    isCodeEntryEnabled = true;
                    Application.Current.Properties["override_text"] = "";
                    Application.Current.Properties["source_override_text"] = responseModel.SourceOverrideString;
                    RoutingCode = "";
                    await Application.Current.SavePropertiesAsync();
                    isRoutingErrorVisibile = false;
                    isInvalidRoutingErrorVisibile = true;
                    navButton = false;

                    if (Device.RuntimePlatform == "Android")
                        DependencyService.Get<IKeyboardDismissalService>().DismissKeyboard();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                        { "Method", "ValidateRoutingCode()" }
                });
            }
        }
        /// <summary>
        /// Fills the environment picker with three fixed entries. SelectedVAE starts empty and is
        /// not read back from Preferences here.
        /// </summary>
        private void LoadVACEEnv()
        {
            VirtualAgentEnvironment = new List<string>();
            VirtualAgentEnvironment.Add("dev");
            VirtualAgentEnvironment.Add("qa");
            VirtualAgentEnvironment.Add("prod");
        }
        /// <summary>
        /// Builds the display name as family name, a space, then given name, with initials from the
        /// first letter of each. For example, family "Xy" and given "Ab" give "Xy Ab" and "XA".
        /// With no given name the user is shown as the localized Guest text and EmailId is left as
        /// it was.
        /// </summary>
        private void LoadUserData()
        {
            User user = new User();
            user = DependencyService.Resolve<IAuthenticationService>().GetLoggedInUser();
            try
            {
                if (!string.IsNullOrEmpty(user.GivenName))
                {
                    if (!string.IsNullOrEmpty(user.FamilyName))
                    {
                        UserName = user.FamilyName + " " + user.GivenName;
                        Initial = user.FamilyName.Substring(0, 1) + user.GivenName.Substring(0, 1);
                    }
                    else
                    {
                        UserName = user.GivenName;
                        Initial = user.GivenName.Substring(0, 1);
                    }
                    EmailId = user.Email;
                }
                else
                {
                    UserName = AppResources.Guest;
                    Initial = UserName.Substring(0, 1);
                }
            }
            catch (Exception ex)
            {
                UserName = AppResources.NotAvailable;
                Initial = "NA";
                EmailId = AppResources.NotAvailable;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Also fills the Language and DateFormat picker lists by splitting comma-separated config
        /// values.
        /// </summary>
        public string LoadSelectedLanguage()
        {
            try
            {
                // A missing key leaves the language empty, and the else branch below picks English.
                string language = Application.Current.Properties.ContainsKey("AppLanguage") ? Application.Current.Properties["AppLanguage"].ToString() : string.Empty;
                var configurationManager = DependencyService.Resolve<IConfigurationManager>();
                var preferredLanguage = configurationManager.AppConfig.PreferredLanguage;
                Language = preferredLanguage.Split(',');
                preferredLanguage = configurationManager.AppConfig.DateFormat;
                DateFormat = preferredLanguage.Split(',');
                if (Application.Current.Properties.ContainsKey("AppLanguage"))
                {
                    // The error message shows on a first login, or, in the else branch, when no
                    // language has been saved yet.
                    if (firstTimeLogin.Equals("true"))
                    {
                        IsErrorMessageVisible = true;
                    }
                    else
                    {
                        IsErrorMessageVisible = false;
                    }
                    // If the key exists but holds an empty string, no mapping runs and
                    // selectedLanguage keeps its previous value, which is empty on a new instance.
                    // Unknown culture codes fall back to English.
                    if (!string.IsNullOrEmpty(language))
                    {
                        switch (language)
                        {
                            case "en-US":
                                selectedLanguage = "English";
                                break;
                            case "fr-FR":
                                selectedLanguage = "Français";
                                break;
                            case "de-DE":
                                selectedLanguage = "Deutsch";
                                break;
                            case "it-IT":
                                selectedLanguage = "Italiano";
                                break;
                            case "pt-PT":
                                selectedLanguage = "Português";
                                break;
                            case "es-ES":
                                selectedLanguage = "Español";
                                break;
                            default:
                                selectedLanguage = "English";
                                break;
                        }
                    }
                }
                else
                {
                    IsErrorMessageVisible = true;
                    selectedLanguage = "English";
                }
            }
            catch (Exception ex)
            {
                IsErrorMessageVisible = true;
                selectedLanguage = "English";
                Crashes.TrackError(ex);
            }
            return selectedLanguage;
        }
        /// <summary>
        /// If no date format is saved, "MMM-DD" is written and saved; SavePropertiesAsync is
        /// started but not awaited. On an exception the same default is returned without being
        /// stored.
        /// </summary>
        public string LoadDateInfo()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("DateFormat"))
                {
                    selectedDateformat = Application.Current.Properties["DateFormat"].ToString();
                }
                else
                {
                    Application.Current.Properties["DateFormat"] = "MMM-DD";
                    selectedDateformat = Application.Current.Properties["DateFormat"].ToString();
                    Application.Current.SavePropertiesAsync();
                }
            }
            catch (Exception)
            {
                selectedDateformat = "MMM-DD";
            }
            return selectedDateformat;
        }

        /// <summary>
        /// Reads the embedded AgentLanguages.json from the Config namespace, deserializes it, and
        /// fills the human-language lists without changing any selection. On failure
        /// HumanAgentLanguageList stays unset. BindHumanLanguages then does nothing and
        /// HumanLanguage stays null, so LoadHumanLanguageInfo falls back to "English" unless a
        /// choice was saved before.
        /// </summary>
        private void LoadHumanLanguages()
        {
            Stream stream = null;
            try
            {

                var assemblyName = GetType().Assembly;
                var resourceName = $"AgentLanguages.json";

                stream = assemblyName.GetManifestResourceStream($"Obrefen.Support.ConnectApp.Config.{resourceName}");

                using (var reader = new StreamReader(stream))
                {
                    var json = reader.ReadToEnd();
                    HumanAgentLanguageList = JsonConvert.DeserializeObject<HumanAgentLanguageList>(json);
                    BindHumanLanguages(false);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"ConfigFile", "Failed to initilize AppConfig" }
                });
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Matches entries by country name, ignoring case, and uses only the first match. Its
        /// languages are sorted by HumanAgentLanguage and fill two lists: the names for the picker
        /// and the full SupportedLanguage items. If no entry matches, indexing [0] throws.
        /// LoadHumanLanguages catches this, but the SelectedCountry setter does not.
        /// </summary>
        private void BindHumanLanguages(bool IsCountryChanged)
        {
            if (HumanAgentLanguageList != null)
            {
                var filteredSupportedLanguage = HumanAgentLanguageList?.HumanAgentLanguage.Where(x => x.CountryName.ToUpper() == selectedCountry.ToUpper()).Select(x => x.SupportedLanguages)
                                            .ToList();

                var HumanLanguageInfo = (filteredSupportedLanguage[0].OrderBy(a => a.HumanAgentLanguage)).Select(x => x.HumanAgentLanguage);

                HumanLanguage = HumanLanguageInfo.ToList();

                var SupportedHumanLanguageInfo = (filteredSupportedLanguage[0].OrderBy(a => a.HumanAgentLanguage));
                SupportedHumanLanguage = SupportedHumanLanguageInfo.ToList();

                // Goes through the property setters, so both choices are saved. The app language
                // change also re-localizes the UI and pushes analytics.
                if (IsCountryChanged)
                {
                    var CountryLangauges = SupportedHumanLanguageInfo.FirstOrDefault(a => a.LanguagePriority == 1);
                    SelectedHumanLanguage = CountryLangauges.HumanAgentLanguage;
                    SelectedLanguage = CountryLangauges.DigitalAgentLanguage;
                }
            }
        }

        /// <summary>
        /// Order of choice: the saved HumanLanguage; otherwise the app language's display name when
        /// the human list contains it; otherwise the first name in the sorted list. The last two
        /// choices are also saved. An empty or missing list throws, and "English" is returned
        /// without being saved.
        /// </summary>
        public string LoadHumanLanguageInfo()
        {

            try
            {
                if (Application.Current.Properties.ContainsKey("HumanLanguage"))
                {
                    selectedHumanLanguage = Application.Current.Properties["HumanLanguage"].ToString();

                }
                else if (HumanLanguage.Contains(selectedLanguage))
                {
                    Application.Current.Properties["HumanLanguage"] = selectedLanguage;
                    selectedHumanLanguage = Application.Current.Properties["HumanLanguage"].ToString();
                    Application.Current.SavePropertiesAsync();
                }
                else
                {
                    Application.Current.Properties["HumanLanguage"] = HumanLanguage[0];
                    selectedHumanLanguage = Application.Current.Properties["HumanLanguage"].ToString();
                    Application.Current.SavePropertiesAsync();
                }
            }
            catch (Exception)
            {
                selectedHumanLanguage = "English";
            }
            return selectedHumanLanguage;
        }


        /// <summary>
        /// Config entries are split on '-' into name and code, so an entry such as "France-FR" maps
        /// "France" to "FR". A name listed twice makes Add throw, and an entry without '-' throws
        /// on the index.
        /// </summary>
        public void LoadCountry()
        {
            var region = RegionInfo.CurrentRegion;
            var currentRegion = region.DisplayName;
            List<string> countryList = new List<string>();
            var countries = DependencyService.Resolve<IConfigurationManager>().AppConfig.PreferredCountry.Split(',');
            foreach (var country in countries)
            {
                var countryItem = country.Split('-');
                CountryCodes.Add(countryItem[0], countryItem[1]);
                countryList.Add(countryItem[0]);
            }

            string regionCode = string.Empty;
            // The device region's display name is looked up in the configured countries.
            var isUSCRoute = CountryCodes.TryGetValue(currentRegion, out regionCode);
            // With no saved country, a listed region with a non-empty code is used. An unlisted
            // region uses "United States", and a saved country is kept. If the region is listed
            // with an empty code and nothing is saved, no branch runs and selectedCountry stays
            // empty, so SavePreferredCountry is skipped.
            if (!Application.Current.Properties.ContainsKey("selected_country") && isUSCRoute && !string.IsNullOrEmpty(regionCode))
            {
                selectedCountry = currentRegion;
                Application.Current.Properties["selected_country"] = selectedCountry;
            }
            else if (!Application.Current.Properties.ContainsKey("selected_country") && !isUSCRoute)
            {
                selectedCountry = "United States";
                Application.Current.Properties["selected_country"] = selectedCountry;
            }
            else if (Application.Current.Properties.ContainsKey("selected_country"))
            {
                string country = Application.Current.Properties["selected_country"].ToString();
                selectedCountry = country;
                Application.Current.Properties["selected_country"] = selectedCountry;
            }
            Application.Current.SavePropertiesAsync();
            if (!string.IsNullOrEmpty(selectedCountry))
            {
                SavePreferredCountry(selectedCountry);
            }
            // The picker list is sorted alphabetically; CountryCodes keeps the configured entries.
            countryList?.Sort();
            Country = countryList;
        }
        /// <summary>
        /// Display names map to culture codes, and any other value, including null or empty, gives
        /// en-US. The culture is applied to AppResources and to the platform locale through
        /// ILocalize before Translator.Instance.Invalidate is called. Constants.GuestName and
        /// LoadUserData run after the culture change so that they pick up the new Guest text.
        /// Analytics receives the display name, not the culture code.
        /// </summary>
        private void SavePreferedLanguage(string language)
        {
            switch (language)
            {
                case "English":
                    Application.Current.Properties["AppLanguage"] = "en-US";
                    break;
                case "Français":
                    Application.Current.Properties["AppLanguage"] = "fr-FR";
                    break;
                case "Deutsch":
                    Application.Current.Properties["AppLanguage"] = "de-DE";
                    break;
                case "Italiano":
                    Application.Current.Properties["AppLanguage"] = "it-IT";
                    break;
                case "Português":
                    Application.Current.Properties["AppLanguage"] = "pt-PT";
                    break;
                case "Español":
                    Application.Current.Properties["AppLanguage"] = "es-ES";
                    break;
                default:
                    Application.Current.Properties["AppLanguage"] = "en-US";
                    break;
            }

            AppResources.Culture = new CultureInfo(Application.Current.Properties["AppLanguage"].ToString());
            DependencyService.Get<ILocalize>().SetLocale(AppResources.Culture);
            Application.Current.SavePropertiesAsync();
            Translator.Instance.Invalidate();

            Constants.GuestName = AppResources.Guest;

            LoadUserData();

            analyticsService.PushFirebaseUserProperty("Language", language);
            analyticsService.PushFirebaseEvent("Language Selection", "Language", language);
        } 
        private void SavePreferedHumanLanguage(string language)
        {
            Application.Current.Properties["HumanLanguage"] = language;
            Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Stores the country, then writes its region code to Preferences as DebugCountryCode, with
        /// "USA" for countries not in CountryCodes. The reset after TryGetValue is needed because a
        /// failed lookup sets regionCode to null. The name is also set on the SelectedCountry model
        /// from the Autofac container.
        /// </summary>
        private void SavePreferredCountry(string country = "United States")
        {
            Application.Current.Properties["selected_country"] = country;
            Application.Current.SavePropertiesAsync();
            var regionCode = "USA";
            var resourceId = country;
            if (!CountryCodes.TryGetValue(country, out regionCode))
                regionCode = "USA";
            Xamarin.Essentials.Preferences.Set("DebugCountryCode", regionCode);
            App.Container.Resolve<Models.SelectedCountry>().Country = resourceId;
        }
        /// <summary>
        /// Saves the format string and pushes it as the analytics event name.
        /// </summary>
        private void SavePreferedDateFormat(string dateType)
        {
            Application.Current.Properties["DateFormat"] = dateType;
            Application.Current.SavePropertiesAsync();
            analyticsService.PushFirebaseEvent(dateType);
        }
        /// <summary>
        /// Unlike the other settings, the environment goes to Xamarin.Essentials Preferences under
        /// "vaceEnv". The configuration manager is asked to reload right after.
        /// </summary>
        private void VirtualAgentEnvironmentSelected()
        {
            Preferences.Set("vaceEnv", SelectedVAE);
            DependencyService.Resolve<IConfigurationManager>().ReloadConfig();
        }

        /// <summary>
        /// A new Command is built on each read of this property. Validation runs only while the
        /// device is online; offline, the tap does nothing and shows no message.
        /// </summary>
        public ICommand ApplyBtn_Clicked => new Command(async (obj) =>
        {
            try
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await ValidateRoutingCode();
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }
        });

        /// <summary>
        /// Returns the routing code to an editable state: the entry is enabled on a white
        /// background, Apply is shown and Edit is hidden. It also clears both the stored
        /// override_text and the entry text, disables navButton, and sets the routing error flag
        /// visible.
        /// </summary>
        public ICommand EditBtn_Clicked => new Command(async (obj) =>
        {
            try
            {
                isApplyVisible = true;
                isCodeEntryEnabled = true;
                isEditVisible = false;
                backGroundColor = Color.White;
                navButton = false;
                Application.Current.Properties["override_text"] = "";
                await Application.Current.SavePropertiesAsync();
                RoutingCode = "";
                isRoutingErrorVisibile = true;
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }
        });
    }
}
