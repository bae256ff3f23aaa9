/*
 * Reads session timeout settings from AppConfig.SessionTimeoutUrl with a bearer token from
 * ISecureTokenService and deserializes the JSON body into a SessionTimeout. Any exception is
 * reported to App Center Crashes with the elapsed time, including a failed token request or
 * malformed JSON. In that case a default-constructed SessionTimeout is returned, so the caller
 * gets a new instance rather than an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Microsoft.AppCenter.Crashes;

namespace Obrefen.Support.ConnectApp.Services
{
    public class SessionTimeoutService : BaseService, ISessionTimeoutService
    {
        public SessionTimeoutService() : this(new DependencyServiceWrapper())
        {
        }
        public SessionTimeoutService(IDependencyService dependencyService) : base(dependencyService)
        {
        }
        public async Task<SessionTimeout> GetSessionTimeoutData()
        {
            var start = DateTime.Now;
            string result = "";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    int timeoutSeconds = 20;
                    // A non-numeric value makes TryParse yield 0, and any value of 10 or less
                    // leaves the HttpClient default timeout in place.
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeoutSeconds);
                    if (timeoutSeconds > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeoutSeconds);
                    }
                    var accessToken = await Xamarin.Forms.DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    result = await (await httpClient.GetAsync(AppConfig.SessionTimeoutUrl)).Content.ReadAsStringAsync();
                    // The status code is not checked, so an error body is deserialized like any
                    // other. If it is not valid JSON, the deserializer throws and the catch below
                    // runs.
                    return JsonConvert.DeserializeObject<SessionTimeout>(result);
                }
            }
            catch (Exception ex)
            {
                var totalSecond = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>() {
                    {"Method","GetSessionTimeoutData" },
                    {"result",result },
                    {"url",AppConfig.SessionTimeoutUrl },
                    {"ResponseTime",totalSecond.ToString() }
                });
            }
            return new SessionTimeout();
        }
    }
}
