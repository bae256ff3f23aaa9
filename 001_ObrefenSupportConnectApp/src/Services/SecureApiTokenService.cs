/*
 * Gets a bearer token from the configured secure token endpoint with a client_credentials grant
 * and caches it in memory for later calls. GetAccessToken returns the cached token while more than
 * three minutes of its lifetime remain. Otherwise it posts multipart form fields, deserializes the
 * JSON response, and records the token with its refresh window. Failures are reported to App
 * Center Crashes and rethrown to the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message.Response;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.Services
{
    public class SecureApiTokenService : ISecureTokenService
    {
        private string SessionToken { get; set; } = string.Empty;
        private DateTime? RefreshedTime { get; set; }
        private DateTime? NextRefreshTime { get; set; }

        public async Task<string> GetAccessToken()
        {
            if (!string.IsNullOrEmpty(SessionToken))
            {
                if (RefreshedTime != null && NextRefreshTime != null)
                {
                    // DateDelta is the token lifetime in minutes, and subtracting the elapsed
                    // minutes gives the minutes still left, which Convert.ToInt32 rounds. With
                    // expires_in 3600 the lifetime is 60, so after 56 minutes 4 remain and the
                    // cached token is reused, while after 57 only 3 remain and a new one is
                    // fetched.
                    double DateDelta = (NextRefreshTime - RefreshedTime).Value.TotalMinutes;
                    if (Convert.ToInt32(DateDelta - (DateTime.Now - RefreshedTime).Value.TotalMinutes) > 3)
                    {
                        return SessionToken;
                    }
                }
            }

            string secureAuthUrl = DependencyService.Resolve<IConfigurationManager>().AppConfig.SecureTokenAuthUrl;

            try
            {
                var content = new HttpContent[] {
                    new StringContent("client_credentials"),  //grant_type
                    new StringContent("<client-id>"),  //client_id
                    new StringContent("<client-secret>"),       //client_secret
                    new StringContent("<client-id>"),  //resource
                };

                var httpRequestMsg = new MultipartFormDataContent();
                httpRequestMsg.Add(content[0], "grant_type");
                httpRequestMsg.Add(content[1], "client_id");
                httpRequestMsg.Add(content[2], "client_secret");
                httpRequestMsg.Add(content[3], "resource");

                using (var httpClient = new HttpClient())
                {
                    using (var httpResponse = await httpClient.PostAsync(secureAuthUrl, httpRequestMsg))
                    {
                        using (System.IO.Stream stream = await httpResponse.Content.ReadAsStreamAsync())
                        using (var streamReader = new System.IO.StreamReader(stream))
                        using (var jsonReader = new Newtonsoft.Json.JsonTextReader(streamReader))
                        {
                            var serializer = new Newtonsoft.Json.JsonSerializer();
                            var tokenResponse = serializer.Deserialize<SecureApiResponse>(jsonReader);
                            // A null response leaves SessionToken null, so the next call fetches
                            // again whatever times are set below.
                            SessionToken = tokenResponse?.access_token;
                            int timeoutSeconds = 3000;
                            if (tokenResponse != null)
                            {
                                // If expires_in does not parse, TryParse sets timeoutSeconds to 0,
                                // so NextRefreshTime equals the current time and the next call
                                // requests a new token.
                                int.TryParse(tokenResponse.expires_in, out timeoutSeconds);
                            }
                            RefreshedTime = DateTime.Now;
                            NextRefreshTime = DateTime.Now.AddSeconds(timeoutSeconds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw;
            }

            return SessionToken;
        }
    }
}
