/*
 * Fetches product information from the endpoint in AppConfig.ProductInfoUrl and returns the raw
 * response body as a string. Both overloads build a new HttpClient per call, apply the configured
 * timeout, and attach a bearer token from the ISecureTokenService registered with Xamarin.Forms
 * DependencyService. They read the body without checking the status code. The parameterless
 * overload sends a GET, and the other POSTs a JSON-serialized ProductInfo to the same URL. Any
 * exception, including one thrown while getting the token, is reported to App Center Crashes with
 * the elapsed time, and an empty string is returned instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace Obrefen.Support.ConnectApp.Services
{
    public class ProductListService : BaseService, IProductInfo
    {
        readonly IDependencyService _dependencyService;

        /// <summary>
        /// The parameterless constructor supplies a new DependencyServiceWrapper, and the same
        /// instance goes to BaseService and into _dependencyService.
        /// </summary>
        public ProductListService() : this(new DependencyServiceWrapper())
        {

        }
        public ProductListService(IDependencyService dependencyService) : base(dependencyService)
        {
            this._dependencyService = dependencyService;
        }

        #region ProductInfo
        public async Task<string> ProductInfo()
        {
            var start = DateTime.Now;
            string result = "";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    int timeoutSeconds = 20;
                    // TryParse writes 0 into timeoutSeconds when AppConfig.HttpsRequestTimeOut is
                    // not a number, so the 20 above does not survive. Any value of 10 or less
                    // leaves the client's default timeout in place: "30" gives 30 seconds, while
                    // "8" is ignored.
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeoutSeconds);
                    if (timeoutSeconds > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeoutSeconds);
                    }
                    var accessToken = await Xamarin.Forms.DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    // A non-success status does not throw here, so an error body is returned in
                    // the same way as product data.
                    result = await (await httpClient.GetAsync(AppConfig.ProductInfoUrl)).Content.ReadAsStringAsync();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The elapsed time is measured from the start of the call, so it includes the time
                // spent getting the token.
                var totalSecond = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string,string>() {
                    {"Method","ProductInfo()" },
                    {"result",result },
                    {"url",AppConfig.ProductInfoUrl },
                    {"ResponseTime",totalSecond.ToString() }
                });
            }
            return result;
        }
        #endregion

        #region ProductInfo
        public async Task<string> ProductInfo(string keyIn)
        {
            var start = DateTime.Now;
            string result = "";
            string jsonData = string.Empty;
            try
            {
                // The key is sent as DB_Product_Name, and jsonData is declared outside the try so
                // that it can be attached to the crash report.
                jsonData = JsonConvert.SerializeObject(new ProductInfo()
                {
                    DB_Product_Name = keyIn
                });

                using (var httpClient = new HttpClient())
                {
                    int timeoutSeconds = 20;
                    int.TryParse(AppConfig.HttpsRequestTimeOut, out timeoutSeconds);
                    if (timeoutSeconds > 10)
                    {
                        httpClient.Timeout = new TimeSpan(0, 0, timeoutSeconds);
                    }
                    var accessToken = await Xamarin.Forms.DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    StringContent contentData = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    result = await (await httpClient.PostAsync(AppConfig.ProductInfoUrl, contentData)).Content.ReadAsStringAsync();
                    return result;
                }
            }
            catch (Exception ex)
            {
                var totalSecond = DateTime.Now - start;
                Crashes.TrackError(ex, new Dictionary<string, string>() {
                    {"Method","ProductInfo" },
                    {"result",result },
                    {"url",AppConfig.ProductInfoUrl },
                    {"data",jsonData },
                    {"ResponseTime",totalSecond.ToString() }
                });
            }
            return result;
        }
        #endregion

    }
}
