/*
 * Builds a profile of the current user and device (name, email, language, country and device
 * details) and sends it to backend endpoints to get a chat session token and to record customer
 * data. GetSessionToken calls GetBreadCrumbData first. It reuses the cached SessionResponse while
 * more than ten minutes remain of its 59-minute window and the stored name, language and country
 * still match. Otherwise it posts a SessionRequest with a bearer access token, caches the reply
 * and starts the video and audio call services with its tokens. UpdatePostChannelIdCreation posts
 * a UserInfo record built by GetBreadCrumbDataForUserUpdate, which also adds a phone number. Both
 * requests take their timeout from AppConfig and report failures to App Center Crashes.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Services
{
    public class TwilioChatSvc : BaseService, ITwilioChatSvc
    {
        private readonly IDependencyService _dependencyService;
        /// <summary>
        /// Identity, language code and country sent with the most recent token request. The cache
        /// check in GetSessionToken compares the current breadcrumb values against them.
        /// </summary>
        private string UserName { get; set; }
        private string LangCode { get; set; }
        private string Country { get; set; }

        /// <summary>
        /// Set together only after a successful, non-null session reply, 59 minutes apart. While
        /// either is null, GetSessionToken always makes a new request.
        /// </summary>
        private DateTime? RefreshedTime { get; set; }
        private DateTime? NextRefreshTime { get; set; }
        public string AzureBotSessionKey { get; set; }
        /// <summary>
        /// Last deserialized session reply, whose token and audioToken GetSessionToken returns and
        /// hands to the call services; it is null after a failed status or after a call with cached
        /// set to false.
        /// </summary>
        public SessionResponse SessionResponse { get; set; }

        /// <summary>
        /// Maps culture tags to two-letter codes. Any other stored value, including the "English"
        /// fallback, has no entry, so lookups yield null and the callers fall back to "en".
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCode = new Dictionary<string, string>
        {
            {"fr-FR","fr"},
            {"de-DE","de"},
            { "en-US", "en" },
            { "it-IT", "it" },
            { "es-ES", "es" },
            { "pt-PT", "pt" }
        };

        /// <summary>
        /// Keyed by the English country name that RegionInfo reports, giving three-letter codes; a
        /// name not listed yields null and the callers fall back to "USA".
        /// </summary>
        private static readonly Dictionary<string, string> CountryCode = new Dictionary<string, string>
        {
            {"United States","USA"},
            {"Spain","ESP"},
            {"Germany","DEU"},
            {"Italy","ITA"},
            {"France","FRA"},
            { "Portugal", "PRT" }
        };

        public TwilioChatSvc() : this(new Obrefen.Support.ConnectApp.Helpers.DependencyServiceWrapper()) { }

        /// <summary>
        /// The same dependency service is used for locale, authentication and call-service lookups.
        /// </summary>
        public TwilioChatSvc(IDependencyService dependencyService) : base(dependencyService)
        {
            _dependencyService = dependencyService;
        }

        /// <summary>
        /// Gets the bread crumb data.
        /// </summary>
        /// <returns>The bread crumb data.</returns>
        public BreadCrumbData GetBreadCrumbData()
        {
            string userName = string.Empty;
            string country = string.Empty;
            string email = string.Empty;
            string language = "English";
            string firstName = string.Empty;
            string lastName = string.Empty;

            // Get app language
            try
            {
                // A missing "AppLanguage" key or a missing Application.Current throws here, which
                // the catch turns into "English".
                language = Application.Current.Properties["AppLanguage"].ToString();
            }
            catch
            {
                language = "English";
            }
            // Example: "de-DE" becomes "de"; "English" is not a key, so language becomes null and
            // is set to "en" below.
            LanguageCode.TryGetValue(language, out language);
            if (string.IsNullOrEmpty(language))
                language = "en";

            // Get device locale
            LocaleInfo localeInfo = _dependencyService.Get<ILocaleManager>().GetCurrentLocale();
            if (!string.IsNullOrEmpty(localeInfo.CountryCode))
            {
                // The keys are country names such as "United States", so the locale's code is
                // looked up by its English name; a country not listed gets the "USA" default below.
                CountryCode.TryGetValue(new System.Globalization.RegionInfo(localeInfo.CountryCode).EnglishName, out country);
            }

            // A non-empty "DebugCountryCode" preference replaces the country found from the
            // locale.
            string debugCountryCode = Preferences.Get("DebugCountryCode", "");
            if (!string.IsNullOrEmpty(debugCountryCode))
            {
                country = debugCountryCode;
            }

            if (string.IsNullOrEmpty(country))
                country = "USA";

            //Get user name from web session
            IAuthenticationService authSvc = _dependencyService.Resolve<IAuthenticationService>();
            try
            {
                User webSession = new User();
                webSession = authSvc.GetLoggedInUser();

                // A signed-in user with a given name is sent under their real name; anyone else
                // gets a guest identity.
                if (webSession != null && !string.IsNullOrEmpty(webSession.GivenName))
                {
                    if (webSession.FamilyName != null)
                    {

                        userName = webSession.GivenName + " " + webSession.FamilyName;
                        firstName = webSession.GivenName;
                        lastName = webSession.FamilyName;
                    }
                    else
                    {
                        userName = webSession.GivenName;
                        firstName = webSession.GivenName;
                        lastName = webSession.FamilyName;
                    }
                    email = webSession?.Email;
                }
                else
                {
                    // The channel id suffix keeps each guest identity distinct, and
                    // GetSessionToken's cache check accepts any name containing the guest text.
                    userName = Constants.GuestName + "_" + HelperApi.ChannelId;
                    firstName = Constants.GuestName;
                    lastName = "";
                }

            }
            catch (Exception ex)
            {
                // A failure while reading the user is only written to the console, so the names
                // keep whatever was set before the throw, at first empty strings.
                System.Console.WriteLine(ex);
            }


            debugCountryCode = Preferences.Get("DebugCountryCode", "");
            if (!string.IsNullOrEmpty(debugCountryCode))
            {
                country = debugCountryCode;
            }

            // OsCountry gets the same resolved country, while OsLanguage is the raw locale
            // language rather than the app language.
            return new BreadCrumbData()
            {
                Country = country,
                Email = email,
                Language = language,
                UserName = userName,
                FirstName = firstName,
                LastName = lastName,
                OsCountry = country,
                OsLanguage = localeInfo.LanguageCode,
                Manufacturer = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Manufacturer : "Unknown",
                DeviceModel = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Model : "Unknown",
                Platform = Device.RuntimePlatform
            };
        }

        /// <summary>
        /// Gets the session Token from Token Auth.
        /// </summary>
        /// <returns>The session token.</returns>
        /// <param name="baseurl">Baseurl.</param>
        /// <param name="cached">Cached.</param>
        public async Task<string> GetSessionToken(string baseurl, bool cached = true)
        {
            // An empty or null URL falls back to the configured token endpoint.
            if (string.IsNullOrEmpty(baseurl))
                baseurl = AppConfig.TokenAuthUrl;

            if (!cached)
            {
                // Clearing the cached reply makes the reuse check fail, so a new token is always
                // requested.
                SessionResponse = null;
            }


            DateTime start = DateTime.Now;
            string jsonData = string.Empty;

            // Built before the cache check because reuse depends on comparing this data with the
            // values stored by the last request.
            BreadCrumbData breadCrumbData = GetBreadCrumbData();

            if (RefreshedTime != null && NextRefreshTime != null)
            {
                var ts = NextRefreshTime.Value - RefreshedTime.Value;
                var TotalMinutes = ts.TotalMinutes;
                ts = DateTime.Now - RefreshedTime.Value;
                // Remaining minutes of the window, rounded to an int. Example: refreshed at 10:00
                // with expiry 10:59; at 10:40 the result is 59 − 40 = 19, so the token is reused,
                // and at 10:50 it is 9, so a new one is fetched.
                if (Convert.ToInt32(TotalMinutes - ts.TotalMinutes) > 10)
                {
                    // The name, language and country checks use substring matching, so a guest
                    // name or one containing the stored name passes; any failed check falls
                    // through to a new request.
                    if (breadCrumbData.UserName.Contains(AppResources.Guest) || breadCrumbData.UserName.Contains(this.UserName))
                    {
                        if (this.SessionResponse != null && !string.IsNullOrEmpty(this.LangCode) && this.LangCode.Contains(breadCrumbData.Language) &&
                            !string.IsNullOrEmpty(this.Country) && this.Country.Contains(breadCrumbData.Country))
                        {
                            // This early return skips the call-service initialization at the end
                            // of the method.
                            return SessionResponse?.token;
                        }
                    }
                }

            }

            try
            {
                var data = new SessionRequest
                {
                    device = Device.Idiom.ToString(),
                    identity = breadCrumbData.UserName,
                    emailId = breadCrumbData.Email,
                    country = breadCrumbData.Country,
                    language = breadCrumbData.Language,
                    auth_token = "1023",
                    queue_name = "Support"
                };

                jsonData = JsonConvert.SerializeObject(data);

                // Stored before the request is sent, so they hold the values of the latest attempt
                // even if it fails.
                this.LangCode = breadCrumbData.Language;
                this.Country = breadCrumbData.Country;
                this.UserName = breadCrumbData.UserName;

                using (var httpClient = new HttpClient())
                {
                    int requestTimeOut = 20;
                    // If the setting does not parse, TryParse leaves 0, and values of 10 or less
                    // are ignored, so the client keeps its default timeout; "30" gives a 30-second
                    // timeout.
                    int.TryParse(this.AppConfig.HttpsRequestTimeOut, out requestTimeOut);
                    if (requestTimeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, requestTimeOut);
                    }

                    var currentToken = await Xamarin.Forms.DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ISecureTokenService>().GetAccessToken();
                    // Each request creates a new client and attaches a fresh bearer token from the
                    // secure token service.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", currentToken);
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    using (var response = await httpClient.PostAsync(baseurl, content))
                    {
                        using (var sr = new StreamReader(await response.Content.ReadAsStreamAsync()))
                        {
                            using (JsonReader reader = new JsonTextReader(sr))
                            {
                                JsonSerializer serializer = new JsonSerializer();

                                // Deserialize Object from response. An error status leaves no
                                // session, so its body is never cached as one.
                                SessionResponse = response.IsSuccessStatusCode ? serializer.Deserialize<SessionResponse>(reader) : null;
                                if (SessionResponse != null)
                                {
                                    RefreshedTime = DateTime.Now;
                                    // Starts a 59-minute validity window. This is only set when
                                    // a successful reply deserialized into a non-null response.
                                    NextRefreshTime = DateTime.Now + new TimeSpan(0, 59, 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Records the URL, the request body and the elapsed time, then rethrows, so the
                // call services are not initialized and the caller sees the error.
                TimeSpan timeElapsed = DateTime.Now - start;
                Crashes.TrackError(ex,
                    new Dictionary<string, string> { { "Method", "TwilioChatSvc:GetSessionToken" }, { "url", baseurl }, { "data", jsonData },
                        {"ResponseTime",timeElapsed.ToString() } });
                throw;
            }

            // Runs after every network request, including one with an error status, in which case
            // both services receive null tokens.
            _dependencyService.Resolve<ITwilioVideoChat>().Initialize(SessionResponse?.token, true, true, false);
            _dependencyService.Resolve<ITwilioAudioCall>().Initialize(SessionResponse?.audioToken, true);
            return SessionResponse?.token;
        }

        /// <summary>
        /// Posts the customer record tied to the current channel and returns the raw response body
        /// whatever the status code. Any exception is reported and swallowed, and then the method
        /// returns null.
        /// </summary>
        public async Task<string> UpdatePostChannelIdCreation(string baseurl)
        {
            DateTime start = DateTime.Now;
            string responseBody = null;
            string jsonData = String.Empty;
            try
            {
                var breadCrumbData = GetBreadCrumbDataForUserUpdate();
                if (string.IsNullOrEmpty(baseurl))
                    baseurl = AppConfig.CustomerDataUrl;

                // Also sets OsCountry, which GetBreadCrumbDataForUserUpdate leaves unset.
                var debugCountryCode = Preferences.Get("DebugCountryCode", "");
                if (!string.IsNullOrEmpty(debugCountryCode))
                {
                    breadCrumbData.Country = debugCountryCode;
                    breadCrumbData.OsCountry = debugCountryCode;
                }

                // session_id comes from Constants.ChannelId, and several product fields and
                // entry_channel are sent as empty strings.
                var data = new UserInfo
                {
                    session_id = Constants.ChannelId,
                    username = breadCrumbData.UserName,
                    entry_channel = "",
                    firstname = breadCrumbData.FirstName,
                    lastname = breadCrumbData.LastName,
                    cust_country = breadCrumbData.Country,
                    interaction_language = breadCrumbData.Language,
                    device = Device.Idiom.ToString(),
                    email_address = breadCrumbData.Email,
                    product_name = "",
                    phone_number = breadCrumbData.PhoneNumber,
                    product_serialnumber = "",
                    product_model = "",
                    problem_statement = DeviceInfo.Platform != DevicePlatform.Unknown ? App.FirstMessage : string.Empty,
                    send_customer_info = "false",
                    platform = DeviceInfo.Platform != DevicePlatform.Unknown ? Device.RuntimePlatform : "Unknown",
                    deviceModel = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Model : "Unknown",
                    manufacturer = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Manufacturer : "Unknown",
                    va_language = breadCrumbData.Language
                };
                jsonData = JsonConvert.SerializeObject(data);
                using (var httpClient = new HttpClient())
                {
                    int requestTimeOut = 20;
                    int.TryParse(this.AppConfig.HttpsRequestTimeOut, out requestTimeOut);
                    if (requestTimeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, requestTimeOut);
                    }

                    var currentToken = await Xamarin.Forms.DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", currentToken);
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    // The body is read while the client and the response are still open.
                    using (var response = await httpClient.PostAsync(baseurl, content))
                    {
                        responseBody = await response.Content.ReadAsStringAsync();
                    }
                }

            }
            catch (Exception ex)
            {
                TimeSpan timeElapsed = DateTime.Now - start;
                Crashes.TrackError(ex,
                    new Dictionary<string, string> { { "Method", "UpdatePostChannelIdCreation" }, { "url", baseurl }, { "data", jsonData },
                        { "ResponseTime", timeElapsed.ToString() } });
            }

            return responseBody;
        }

        /// <summary>
        /// Resolves language and country the same way as GetBreadCrumbData but also adds a phone
        /// number. Guests get the plain guest text with no channel suffix, and no device fields are
        /// filled in.
        /// </summary>
        private BreadCrumbData GetBreadCrumbDataForUserUpdate()
        {
            string userName = string.Empty;
            string country = string.Empty;
            string email = string.Empty;
            string language = "English";
            string firstName = string.Empty;
            string lastName = string.Empty;
            string phoneNumber = string.Empty;

            // Get app language
            try
            {
                language = Application.Current.Properties["AppLanguage"].ToString();
            }
            catch
            {
                language = "English";
            }
            LanguageCode.TryGetValue(language, out language);
            if (string.IsNullOrEmpty(language))
                language = "en";

            // Get device locale
            LocaleInfo localeInfo = _dependencyService.Get<ILocaleManager>().GetCurrentLocale();
            if (!string.IsNullOrEmpty(localeInfo.CountryCode))
            {
                CountryCode.TryGetValue(new System.Globalization.RegionInfo(localeInfo.CountryCode).EnglishName, out country);
            }


            // Here the "USA" default is applied before the debug override, so a set preference
            // always wins.
            if (string.IsNullOrEmpty(country))
                country = "USA";

            var debugCountryCode = Preferences.Get("DebugCountryCode", "");
            if (!string.IsNullOrEmpty(debugCountryCode))
            {
                country = debugCountryCode;
            }

            //Get user name from web session
            IAuthenticationService authSvc = _dependencyService.Resolve<IAuthenticationService>();
            try
            {
                User webSession = new User();
                webSession = authSvc.GetLoggedInUser();

                if (webSession != null && !string.IsNullOrEmpty(webSession.GivenName))
                {
                    if (webSession.FamilyName != null)
                    {

                        userName = webSession.GivenName + " " + webSession.FamilyName;
                        firstName = webSession.GivenName;
                        lastName = webSession.FamilyName;
                    }
                    else
                    {
                        userName = webSession.GivenName;
                        firstName = webSession.GivenName;
                        lastName = webSession.GivenName;
                    }

                    email = webSession?.Email;
                }
                else
                {
                    userName = AppResources.Guest;
                    firstName = AppResources.Guest;
                    lastName = "";
                }


                // A user without a phone number, or no user at all, gets an empty string rather
                // than null.
                if(webSession != null && webSession.PhoneNo != null)
                {
                    phoneNumber = webSession.PhoneNo;
                }
                else
                {
                    phoneNumber = "";
                }

            }
            catch (Exception ex)
            {
                // On a failure the fields keep the values set before the throw, and the record is
                // still returned.
                System.Console.WriteLine(ex);
            }

            return new BreadCrumbData()
            {
                Country = country,
                Email = email,
                Language = language,
                UserName = userName,
                FirstName = firstName,
                LastName = lastName,
                PhoneNumber = phoneNumber
            };
        }

    }
}
