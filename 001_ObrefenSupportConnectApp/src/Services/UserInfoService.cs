/*
 * Talks to the customer-data backend: posts the user's contact and product details, reads queue
 * status for the resulting task, fetches stored user info, and validates serial numbers and
 * override text. All five HTTP methods follow the same pattern. Each builds a fresh HttpClient,
 * applies the configured timeout, adds a bearer token from ISecureTokenService, sends JSON, and
 * deserializes the body. Any exception is reported to App Center Crashes with the URL, payload and
 * elapsed time, and then rethrown. PostUserInfoToVirtualAgent and GetRemainingTimeRes share the
 * UserInfoResult property: the second writes it, and the first reads and adjusts it.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Microsoft.AppCenter.Crashes;
using Obrefen.Support.ConnectApp.Helpers;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace Obrefen.Support.ConnectApp.Services
{
    public class UserInfoService : BaseService, IUserInfo
    {
        /// <summary>
        /// Holds the app language name and is then overwritten with its two-letter code during each
        /// PostUserInfoToVirtualAgent call.
        /// </summary>
        private string lang = "English";
        /// <summary>
        /// Maps culture names to the two-letter va_language code sent to the backend; any other
        /// value, including "English", ends up as "en".
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCode = new Dictionary<string, string>
        {
            {"fr-FR", "fr"},
            {"de-DE", "de"},
            {"en-US", "en"},
            {"it-IT", "it"},
            {"es-ES", "es"},
            {"pt-PT", "pt"}
        };
        /// <summary>
        /// Parameterless constructor that routes dependency lookups through
        /// DependencyServiceWrapper.
        /// </summary>
        public UserInfoService() : this(new DependencyServiceWrapper())
        {
        }

        public UserInfoService(IDependencyService dependencyService) : base(dependencyService)
        {

        }

        /// <summary>
        /// Set to the argument of the latest PostUserInfoToVirtualAgent call.
        /// </summary>
        public UserInfo UserInfo { get; set; }
        /// <summary>
        /// Last queue or status reply; written by both PostUserInfoToVirtualAgent and
        /// GetRemainingTimeRes, so it carries over between calls on the same instance.
        /// </summary>
        public UserInfoRes UserInfoResult { get; set; }
        /// <summary>
        /// Posts the user's details and returns the queue reply. On success with a TaskQueueSID,
        /// the status reply from GetRemainingTimeRes is returned. If the first reply also carries
        /// an HOOMessage, that first reply is returned instead. A reply whose Success is not "true"
        /// is returned as is.
        /// </summary>
        public async Task<UserInfoRes> PostUserInfoToVirtualAgent(UserInfo userInfo, string baseUrl)
        {
            DateTime start = DateTime.Now;
            UserInfo = userInfo;
            string result = "";
            // A null or empty URL falls back to the configured customer-data endpoint.
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = AppConfig.CustomerDataUrl;
            }
            try
            {
                // A missing AppLanguage key throws KeyNotFoundException, which the catch turns
                // into "English".
                lang = App.Current.Properties["AppLanguage"].ToString();
            }
            catch
            {
                lang = "English";
            }
            // TryGetValue writes null into lang when the key is absent. For example, "de-DE"
            // becomes "de", while "English" becomes null and then "en" below.
            LanguageCode.TryGetValue(lang, out lang);
            if (string.IsNullOrEmpty(lang))
            {
                lang = "en";
            }
            string jsonData = string.Empty;
            try
            {
                // A non-empty DebugCountryCode preference overwrites both country fields on the
                // caller's own userInfo object, not just on the request.
                string debugcountrycode = Preferences.Get("DebugCountryCode", "");
                if(!string.IsNullOrEmpty(debugcountrycode))
                {
                    userInfo.cust_country = debugcountrycode;
                    userInfo.osCountry = debugcountrycode;
                }
                // Needs the override_text key, a bool under override_selected and text longer than
                // one character, but copies its value from source_override_text. A missing
                // override_selected key or a non-bool value throws, and the outer catch reports
                // and rethrows it.
                if (App.Current.Properties.ContainsKey("override_text") && (bool)App.Current.Properties["override_selected"] && App.Current.Properties["override_text"].ToString().Length > 1)
                {
                    userInfo.source_override = App.Current.Properties["source_override_text"].ToString();
                }
                // The request is a new object; session_id comes from Constants.ChannelId and
                // device data from Xamarin.Forms and Xamarin.Essentials.
                UserInfo req = new UserInfo()
                {
                    session_id = Constants.ChannelId,
                    username = userInfo.username,
                    entry_channel = "chat",
                    firstname = userInfo.firstname,
                    lastname = userInfo.lastname,
                    cust_country = userInfo.cust_country,
                    interaction_language = userInfo.interaction_language,
                    device = Device.Idiom.ToString(),
                    email_address = userInfo.email_address,
                    product_name = userInfo.product_name,
                    phone_number = userInfo.phone_number,
                    product_serialnumber = userInfo.product_serialnumber,
                    product_model = userInfo.product_name,
                    problem_statement = userInfo.problem_statement,
                    send_customer_info = "true",
                    platform = Device.RuntimePlatform,
                    deviceModel = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Model : "Unknown",
                    manufacturer = DeviceInfo.Platform != DevicePlatform.Unknown ? DeviceInfo.Manufacturer : "Unknown",
                    osCountry = userInfo.osCountry,
                    osLanguage = userInfo.osLanguage,
                    overrideVal = userInfo.overrideVal,
                    va_language = lang,
                    source_override = userInfo.source_override
                };

                jsonData = JsonConvert.SerializeObject(req);
                using (var httpClient = new HttpClient())
                {
                    int timeOut = 20;
                    // TryParse writes 0 into timeOut when the setting doesn't parse, so the check
                    // below fails and HttpClient keeps its default timeout. For example, "30"
                    // gives 30 seconds, while "8" or "abc" leave the default.
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeOut);
                    if (timeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeOut);
                    }

                    var token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(baseUrl, content);
                    // The HTTP status is not checked, so an error body goes through the same
                    // deserialization as a success.
                    var responsedata = await response.Content.ReadAsStringAsync();
                    result = responsedata;
                    UserInfoRes serializedResult = JsonConvert.DeserializeObject<UserInfoRes>(result);

                    // Success is compared as the string "true". A body that deserializes to null
                    // takes the else branch and comes back as null.
                    if (serializedResult?.Success == "true")
                    {
                        // A reply without a queue id must not return an earlier call's result.
                        UserInfoResult = null;
                        // A success reply must carry UserInfoQueueId; without it this access
                        // throws, and the outer catch reports and rethrows.
                        if (serializedResult.UserInfoQueueId.TaskQueueSID != null)
                        {
                            // Stores the queue id in shared Constants for use outside this class.
                            Constants.AWTTaskQueueSid = serializedResult.UserInfoQueueId.TaskQueueSID;
                            UserInfoResult = await GetRemainingTimeRes(serializedResult.UserInfoQueueId.TaskQueueSID, lang,serializedResult.UserInfoQueueId.TaskSID);
                        }                       

                        if (UserInfoResult != null && UserInfoResult.UserInfoQueueId != null)
                        {
                            // Values from the status reply win; each null flag falls back to the
                            // first reply's value for the same flag.
                            UserInfoResult.UserInfoQueueId.EnableAudio = UserInfoResult.UserInfoQueueId.EnableAudio ?? serializedResult?.UserInfoQueueId?.EnableAudio;
                            UserInfoResult.UserInfoQueueId.EnableVideo = UserInfoResult.UserInfoQueueId.EnableVideo ?? serializedResult?.UserInfoQueueId?.EnableVideo;
                            UserInfoResult.UserInfoQueueId.EnableText = UserInfoResult.UserInfoQueueId.EnableText ?? serializedResult?.UserInfoQueueId?.EnableText;
                        }

                        // An HOOMessage discards the status reply and returns the first reply
                        // itself, with response time logged only at Debug log level.
                        if (serializedResult.UserInfoQueueId.HOOMessage != null)
                        {
                            UserInfoResult = serializedResult;
                            UserInfoResult.UserInfoQueueId.HOOMessage = serializedResult.UserInfoQueueId.HOOMessage;
                            
                            if(App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                                Analytics.TrackEvent("LA Form Response Time", new Dictionary<string, string>
                                {
                                    { "ResponseTime", (DateTime.Now - start).ToString() }
                                });
                            return UserInfoResult;
                        }
                    }
                    else
                    {
                        // At Debug log level, the raw response is also sent to Analytics for
                        // failed replies.
                        if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                            Analytics.TrackEvent("LA Form Response Time", new Dictionary<string, string>
                            {
                                { "ResponseTime", (DateTime.Now - start).ToString() },
                                { "Status", "Failed" },
                                { "Response", result }
                            });
                        return serializedResult;
                    }
                }
            }
            catch (Exception ex)
            {
                TimeSpan responseTime = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method",  nameof(PostUserInfoToVirtualAgent)},
                    {"result", result },
                    {"url", baseUrl },
                    {"data", jsonData },
                    { "ResponseTime", responseTime.ToString() }
                });
                throw ex;
            }
            // Logged at every log level here, unlike the Debug-only events in the branches above.
            Analytics.TrackEvent("LA Form Response Time", new Dictionary<string, string>
            {
                { "ResponseTime", (DateTime.Now - start).ToString() }
            });

            // UserInfoResult is instance state, cleared above, so it is null when no TaskQueueSID
            // came back.
            return UserInfoResult;
        }

        /// <summary>
        /// Fetches stored user info and returns the raw response body, whatever the HTTP status.
        /// With no URL given, it reads CustomerDataUrl followed by "/" and Constants.ChannelId, for
        /// example "&lt;CustomerDataUrl&gt;/&lt;channel id&gt;".
        /// </summary>
        public async Task<string> GetUserInfo(string baseUrl)
        {
            DateTime start = DateTime.Now;
            string result = "";
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = AppConfig.CustomerDataUrl + "/" + Constants.ChannelId;
            }
            try
            {
                using (var httpClient = new HttpClient())
                {
                    int timeOut = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeOut);
                    if(timeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeOut);
                    }
  
                    var token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var response = await httpClient.GetAsync(baseUrl);
                    var responsedata = await response.Content.ReadAsStringAsync();
                    result = responsedata;
                }
            }
            catch (Exception ex)
            {
                TimeSpan responseTime = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method",  nameof(GetUserInfo)},
                    {"result", result },
                    {"url", baseUrl },
                    { "ResponseTime", responseTime.ToString() }
                });
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Posts the queue id, task id and language code as an "awt messages" request to the
        /// task-queue status endpoint. It stores the deserialized reply in UserInfoResult as well
        /// as returning it, so calling it replaces whatever that property held.
        /// </summary>
        private async Task<UserInfoRes> GetRemainingTimeRes(string queueId,string lang,string taskSID)
        {
            DateTime start = DateTime.Now;
            string result = "";
            string baseurl = AppConfig.TaskQueueStatusNewUrl;
            string jsonData = string.Empty;
            try
            {
                AWTInfo req = new AWTInfo()
                {
                    TaskQueueSID = queueId,
                    LanguageCode = lang,
                    MessageType = "awt messages",
                    TaskSID = taskSID
                };

                jsonData = JsonConvert.SerializeObject(req);
                using (var httpClient = new HttpClient())
                {
                    int timeOut = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeOut);
                    if (timeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeOut);
                    }

                    var token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(baseurl, content);
                    var responsedata = await response.Content.ReadAsStringAsync();
                    result = responsedata;
                    UserInfoResult = JsonConvert.DeserializeObject<UserInfoRes>(result);
                }
            }
            catch (Exception ex)
            {
                TimeSpan responseTime = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method",  nameof(GetRemainingTimeRes)},
                    {"result", result },
                    {"url", baseurl },
                    {"data", jsonData },
                    { "ResponseTime", responseTime.ToString() }
                });
                throw ex;
            }

            return UserInfoResult;
        }

        /// <summary>
        /// Returns true only when the reply deserializes to a non-null object whose Success is
        /// true. An empty or non-object body gives false or throws, depending on how JSON.NET
        /// handles it; any throw is reported and rethrown.
        /// </summary>
        public async Task<bool> IsValidSnowProductSrlNo(string productSrlNo, string baseUrl)
        {
            DateTime start = DateTime.Now;
            string result = "";
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = AppConfig.SerialNumberValidationUrl;
            }
            ProductSrlValidationResp serializedResult = null;
            string jsonReq = string.Empty;
            try
            {
                ProductSrlValidationReq req = new ProductSrlValidationReq()
                {
                    ProdSerialNo = productSrlNo
                };

                jsonReq = JsonConvert.SerializeObject(req);
                // The content is built before the client and is sent once by PostAsync below.
                var content = new StringContent(jsonReq, Encoding.UTF8, "application/json");
                using (var httpClient = new HttpClient())
                {
                    int timeOut = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeOut);
                    if (timeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeOut);
                    }

                    var token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    // Unlike the posts above, both validation calls also ask for a JSON response
                    // through the Accept header.
                    httpClient.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    var response = await httpClient.PostAsync(baseUrl, content);
                    var responsedata = await response.Content.ReadAsStringAsync();
                    result = responsedata;
                    serializedResult = JsonConvert.DeserializeObject<ProductSrlValidationResp>(result);
                }
            }
            catch (Exception ex)
            {
                TimeSpan responseTime = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method",  nameof(IsValidSnowProductSrlNo)},
                    {"result", result },
                    {"url", baseUrl },
                    {"data", jsonReq },
                    { "ResponseTime", responseTime.ToString() }
                });
                throw ex;
            }
            return (serializedResult != null && serializedResult.Success);
        }

        /// <summary>
        /// Posts the override text for validation and returns the deserialized reply, which is null
        /// when the body deserializes to null. With no URL given, it uses
        /// OverrideTextValidationUrl.
        /// </summary>
        public async Task<OverrideValidationResp> IsValidOverrideText(string overrideText, string baseUrl)
        {
            DateTime start = DateTime.Now;
            string result = "";
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = AppConfig.OverrideTextValidationUrl;
            }
            OverrideValidationResp serializedResult = null;
            string jsonReq = string.Empty;
            try
            {
                OverrideValidationReq req = new OverrideValidationReq()
                {
                    OverrideText = overrideText
                };

                jsonReq = JsonConvert.SerializeObject(req);
                var content = new StringContent(jsonReq, Encoding.UTF8, "application/json");
                using (var httpClient = new HttpClient())
                {
                    int timeOut = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeOut);
                    if (timeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeOut);
                    }

                    var token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    httpClient.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    var response = await httpClient.PostAsync(baseUrl, content);
                    var responsedata = await response.Content.ReadAsStringAsync();
                    result = responsedata;
                    serializedResult = JsonConvert.DeserializeObject<OverrideValidationResp>(result);
                }
            }
            catch (Exception ex)
            {
                TimeSpan responseTime = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method",  nameof(IsValidOverrideText)},
                    {"result", result },
                    {"url", baseUrl },
                    {"data", jsonReq },
                    { "ResponseTime", responseTime.ToString() }
                });
                throw ex;
            }
            // Callers must handle a null reply, since no success check happens here.
            return serializedResult;
        }
    }
}
