/*
 * Posts a user feedback request as JSON, with a bearer access token, to the feedback endpoint
 * given by the caller or, when that is empty, by AppConfig. It returns the raw response body.
 * Failures are reported to App Center Crashes with the URL, the payload and the elapsed time, and
 * then rethrown.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp.Services
{
    public class UserFeedbackService : BaseService, IUserFeedback
    {
        public UserFeedbackService() : this(new Obrefen.Support.ConnectApp.Helpers.DependencyServiceWrapper()) { }

        public UserFeedbackService(IDependencyService dependencyService) : base(dependencyService)
        {
        }

        /// <summary>
        /// Returns the response text unparsed, including for error statuses; the caller must
        /// interpret it.
        /// </summary>
        public async Task<string> PostUserFeedback(FeedbackRequest data, string baseUrl)
        {
            DateTime start = DateTime.Now;
            string feedbackResponse = "";
            string jsonData = string.Empty;
            try
            {

                if (string.IsNullOrEmpty(baseUrl))
                    baseUrl = AppConfig.CustomerFeedbackUrl;
                jsonData = JsonConvert.SerializeObject(data);
                using (var httpClient = new HttpClient())
                {
                    int requestTimeOut = 20;
                    // An unparsable setting yields 0, so only values above 10 seconds replace the
                    // client's default timeout.
                    int.TryParse(this.AppConfig.HttpsRequestTimeOut, out requestTimeOut);
                    if (requestTimeOut > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, requestTimeOut);
                    }
                    var currentToken = await Xamarin.Forms.DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", currentToken);
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    // The status code is not checked, so an error reply's body is returned like a
                    // success.
                    var response = await httpClient.PostAsync(baseUrl, content);
                    feedbackResponse = await response.Content.ReadAsStringAsync();
                }

            }
            catch (Exception ex)
            {
                TimeSpan timeElapsed = DateTime.Now - start;
                // "result" holds the body only if the failure happened after it was read, and is
                // empty otherwise.
                Crashes.TrackError(ex,
                    new Dictionary<string, string> { { "Method", "PostUserFeedback" },{ "result", feedbackResponse }, { "url", baseUrl }, { "data", jsonData }, { "ResponseTime", timeElapsed.ToString() } });
                throw;
            }
            return feedbackResponse;
        }
    }
}
