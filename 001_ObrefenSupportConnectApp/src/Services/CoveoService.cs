/*
 * Reports article clicks and article views to a Coveo analytics endpoint as JSON POST requests,
 * authenticated with a bearer API key from AppConfig. Both methods create a new HttpClient for
 * each call, fill the configured URL template with "click" or "view", parse the reply into the
 * shared CoveoResponse property and return it. Failures are logged to App Center Crashes with the
 * raw reply, the URL and the elapsed time, and are not rethrown. A failed call therefore returns
 * whatever CoveoResponse already held, which is null if no call has succeeded.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message.Response;

namespace Obrefen.Support.ConnectApp.Services
{
    /// <summary>
    /// Coveo Analytics Service
    /// </summary>
    public class CoveoService : BaseService, ICoveoService
    {
        #region Constructor
        public CoveoService() : this(new DependencyServiceWrapper())
        {

        }

        public CoveoService(IDependencyService dependencyService) : base(dependencyService)
        {

        }
        #endregion
        #region Properties
        /// <summary>
        /// Shared by both submit methods: each success overwrites it, and each failure leaves the
        /// previous value in place to be returned.
        /// </summary>
        public CoveoResponse CoveoResponse { get; set; }
        #endregion
        #region Constants
        /// <summary>
        /// Substituted into the {0} slot of AppConfig.CoveoAnalyticsUrl to choose the event type.
        /// </summary>
        public const string ClickConstant = "click";
        public const string ViewConstant = "view";
        #endregion
        #region Methods
        public async Task<CoveoResponse> SubmitArticleClick(ArticleListAction articalListAction)
        {
            DateTime start = DateTime.Now;
            string result = "";
            try
            {
                var data = JsonConvert.SerializeObject(articalListAction);
                using (var httpClient = new HttpClient())
                {
                    int timeout = 20;
                    // TryParse writes 0 when parsing fails, so a missing or non-numeric setting
                    // ends with timeout 0 rather than 20. For example, "30" gives a 30-second
                    // timeout, while "abc" or "8" leaves HttpClient's default.
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeout);
                    if (timeout > 10)
                    {
                        httpClient.Timeout = new System.TimeSpan(0, 0, timeout);
                    }
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppConfig.CoveoAnalyticsApiKey);
                    var content = new StringContent(data, Encoding.UTF8, "application/json");
                    // The body is read whatever the HTTP status, so an error reply is still handed
                    // to the deserializer below.
                    result = await (await httpClient.PostAsync(string.Format(AppConfig.CoveoAnalyticsUrl, ClickConstant), content)).Content.ReadAsStringAsync();
                    CoveoResponse = JsonConvert.DeserializeObject<CoveoResponse>(result);
                }
            }
            catch (Exception ex)
            {
                // Elapsed time is counted from the start of the method, so it includes
                // serialization as well as the request.
                TimeSpan span = DateTime.Now - start;
                System.Collections.Generic.Dictionary<string, string> pairs = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Method", "SubmitArticleClick" },
                    { "result", result },
                    { "url", AppConfig.CoveoAnalyticsUrl },
                    { "ResponseTime", span.ToString() }
                };
                Crashes.TrackError(ex, pairs);
            }
            return CoveoResponse;
        }
        public async Task<CoveoResponse> SubmitArticleView(CoveoViewRequest coveoViewRequest)
        {
            DateTime start = DateTime.Now;
            string result = "";
            // Declared outside the try so the catch block can attach the serialized request to the
            // error report.
            string jsonData = "";
            try
            {
                jsonData = JsonConvert.SerializeObject(coveoViewRequest);
                using (var httpClient = new HttpClient())
                {
                    int timeout = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeout);
                    if (timeout > 10)
                    {
                        httpClient.Timeout = new System.TimeSpan(0, 0, timeout);
                    }
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppConfig.CoveoAnalyticsApiKey);
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    result = await (await httpClient.PostAsync(string.Format(AppConfig.CoveoAnalyticsUrl, ViewConstant), content)).Content.ReadAsStringAsync();
                    CoveoResponse = JsonConvert.DeserializeObject<CoveoResponse>(result);
                }
            }
            catch (Exception ex)
            {
                TimeSpan span = DateTime.Now - start;
                System.Collections.Generic.Dictionary<string, string> pairs = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Method", "SubmitArticleView" },
                    { "result", result },
                    { "data", jsonData },
                    { "url", AppConfig.CoveoAnalyticsUrl },
                    { "ResponseTime", span.ToString() }
                };
                Crashes.TrackError(ex, pairs);
            }
            return CoveoResponse;
        }
        #endregion
    }
}
