/*
 * Loads the home-page decision trees (key/value topic entries) from a configured URL and keeps the
 * parsed reply in the instance for about 30 minutes. AddDecisionTrees fetches again when that
 * window runs out, when the breadcrumb user or the app language changes, or when no reply is
 * cached. It posts the language code with a bearer token from ISecureTokenService. It then builds
 * a DecisionTree from the cached reply and sets the greeting on ChatPageViewModel. GetLanguageCode
 * turns the stored AppLanguage culture into a two-letter code, using "en" as the fallback. Errors
 * are logged to App Center and rethrown.
 */
using Autofac;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Services
{
    public class HomeManager : BaseService, IHomeManager
    {
        /// <summary>
        /// This Constructor
        /// </summary>
        public HomeManager() : this(new DependencyServiceWrapper())
        {

        }

        /// <summary>
        /// This parameterized constructor
        /// </summary>
        /// <param name="dependencyService"></param>
        public HomeManager(IDependencyService dependencyService) : base(dependencyService)
        {
            BaseUrl = AppConfig.HomePageDesicionTreesUrl;
        }

        private string BaseUrl;
        /// <summary>
        /// Cultures missing from this table come out as "en" through GetLanguageCode.
        /// </summary>
        private static Dictionary<string, string> LanguageCode = new Dictionary<string, string>
        {
            { "fr-FR", "fr" },
            { "de-DE", "de" },
            { "en-US", "en" },
            { "it-IT", "it" },
            { "es-ES", "es" },
            { "pt-PT", "pt" },
        };
        /// <summary>
        /// Set together with NextRefreshTime only after a non-null reply, so both are null until
        /// the first successful fetch.
        /// </summary>
        private DateTime? RefreshedTime { get; set; }
        private DateTime? NextRefreshTime { get; set; }
        private string LangCode { get; set; }
        private string UserName { get; set; }
        private AdminDecisionTree AdminResponse { get; set; }

        /// <summary>
        /// add decision trees.
        /// </summary>
        /// <returns></returns>
        public async Task<DecisionTree> AddDecisionTrees()
        {
            App.Container.Resolve<ITwilioChatSvc>().GetSessionToken(string.Empty);
            DecisionTree DecisionTreeResponse = new DecisionTree();
            DateTime start = DateTime.Now;
            string result = "";
            try
            {
                // model to json creation for body data
                BreadCrumbData breadCrumbData = App.Container.Resolve<ITwilioChatSvc>().GetBreadCrumbData();
                string requestBody = JsonConvert.SerializeObject(new PickListRequestBody() { lang_code = GetLanguageCode() });

                // After the first fetch the two times are always 30 minutes apart, so the middle
                // test is 30 minus the minutes elapsed, rounded. Refreshed at 10:00 and called at
                // 10:29:40 gives 0.33, which rounds to 0 and triggers a fetch. At 10:29:20 it
                // gives 0.67, which rounds to 1 and keeps the cache. When both times are null the
                // first clause short-circuits before .Value is read.
                if ((RefreshedTime == null && NextRefreshTime == null) || Convert.ToInt32((NextRefreshTime - RefreshedTime).Value.TotalMinutes - (DateTime.Now - RefreshedTime).Value.TotalMinutes) < 1 || !breadCrumbData.UserName.Contains(UserName) || AdminResponse == null || string.IsNullOrEmpty(LangCode) || !LangCode.Contains(GetLanguageCode()))
                {
                    LangCode = GetLanguageCode();
                    // The Guest resource text is kept unless the breadcrumb name does not contain
                    // it, in which case the real user name is stored and later replaces "Guest" in
                    // the greeting.
                    UserName = AppResources.Guest;
                    if (!breadCrumbData.UserName.Contains(AppResources.Guest))
                    {
                        UserName = breadCrumbData.UserName;
                    }
                    // content
                    var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                    // request sending
                    using (var httpClient = new HttpClient())
                    {
                        int timeout = 20;
                        int.TryParse(AppConfig.HttpsRequestTimeOut, out timeout);
                        if (timeout > 10)
                        {
                            httpClient.Timeout = new System.TimeSpan(0, 0, timeout);
                        }
                        // The token comes from the Xamarin.Forms DependencyService, not from the
                        // dependency service injected through the constructor.
                        string token = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        result = await (await httpClient.PostAsync(BaseUrl, content)).Content.ReadAsStringAsync();
                        AdminResponse = JsonConvert.DeserializeObject<AdminDecisionTree>(result);
                        // A null parse leaves the old timestamps as they are, but AdminResponse is
                        // then null, so the next call fetches again.
                        if (AdminResponse != null)
                        {
                            RefreshedTime = DateTime.Now;
                            NextRefreshTime = DateTime.Now + new TimeSpan(0, 30, 0);
                        }
                    }
                    // Response time is sent to Analytics only when the app runs at Debug log
                    // level.
                    if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                    {
                        Analytics.TrackEvent("HomePage Data", new Dictionary<string, string>
                        {
                            { "ResponseTime", (DateTime.Now - start).ToString() }
                        });
                    }
                }
                // Runs on both the fetched and the cached path, so every call rebuilds a fresh
                // DecisionTree from AdminResponse.
                if (AdminResponse != null)
                {
                    // The language comes from the first data entry and falls back to "en" when
                    // that entry has none.
                    DecisionTreeResponse.language = !string.IsNullOrEmpty(AdminResponse.data[0]?.language) ? AdminResponse.data[0]?.language : "en";

                    DecisionTreeResponse.DecisionTreeList = new System.Collections.ObjectModel.ObservableCollection<DecisionTreeDetails>();
                    foreach (Datum datum in AdminResponse.data)
                    {
                        // Each datum overwrites the greeting, so with several entries the last
                        // one's greeting and sender remain on the view model.
                        App.Container.Resolve<ChatPageViewModel>().GreetingMessage = datum.greeting_prompt.Replace("Guest", UserName);
                        App.Container.Resolve<ChatPageViewModel>().GreetintMessageFrom = datum.From;
                        foreach (DecisionTreeList decisionTreeList in datum.DecisionTreeList)
                        {
                            // Entries that are null or have an empty key or value are left out of
                            // the result.
                            if (!string.IsNullOrEmpty(decisionTreeList?.DecisionTreeKey) && !string.IsNullOrEmpty(decisionTreeList.DecisionTreeValue))
                            {
                                DecisionTreeResponse.DecisionTreeList.Add(new DecisionTreeDetails
                                {
                                    DecisionTreeKey = decisionTreeList.DecisionTreeKey,
                                    DecisionTreeValue = decisionTreeList.DecisionTreeValue
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TimeSpan span = DateTime.Now - start;
                System.Collections.Generic.Dictionary<string, string> pairs = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Method", "AddDecisionTrees" },
                    { "result", result },
                    { "url", BaseUrl },
                    { "ResponseTime", span.ToString() }
                };
                Crashes.TrackError(ex, pairs);
                // The language was stored before the request; clearing it makes the next call
                // fetch again instead of serving the earlier response as the new language's.
                LangCode = null;
                // Rethrows after logging, so callers still see the failure.
                throw ex;
            }
            return DecisionTreeResponse;
        }

        /// <summary>
        /// Returns the language code for the app's language culture.
        /// </summary>
        /// <returns></returns>
        private string GetLanguageCode()
        {
            if (Application.Current.Properties["AppLanguage"] != null)
            {
                string languageCode = Application.Current.Properties["AppLanguage"].ToString();
                // TryGetValue sets languageCode to null for an unlisted culture, which the check
                // below turns into "en". For example, "de-DE" gives "de" and "ja-JP" gives "en".
                LanguageCode.TryGetValue(languageCode, out languageCode);
                if (string.IsNullOrEmpty(languageCode))
                {
                    languageCode = "en";
                }

                return languageCode;
            }
            else
            {
                return "en";
            }
        }
    }
}
