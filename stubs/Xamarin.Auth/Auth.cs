// Stand-in for Xamarin.Auth: the OAuth2 authenticator, its account and its login presenter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account()
            : this(null, null)
        {
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }

        /// <summary>
        /// The properties as key=value pairs joined by '&amp;'.
        /// </summary>
        public override string ToString()
        {
            return string.Join("&", Properties.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public void OnSucceeded(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }
    }

    public class OAuth2Authenticator : Authenticator
    {
        /// <summary>
        /// getUsernameAsync and isUsingNativeUI are dropped here, so the Account that Login
        /// completes with has a null Username, unlike Xamarin.Auth, which fills the username from
        /// getUsernameAsync after the token is obtained.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            AccessTokenUrl = accessTokenUrl;
        }

        public string ClientId { get; }
        public string ClientSecret { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public Uri AccessTokenUrl { get; }
    }
}

namespace Xamarin.Auth.Presenters
{
    using System.Net.Http;
    using Newtonsoft.Json.Linq;

    public class OAuthLoginPresenter
    {
        /// <summary>
        /// Does what the phone's browser and the provider do: asks the authorize URL for a code,
        /// takes it from the redirect to the app's redirect URL, trades it at the access token URL
        /// and completes the authenticator with the answer; any refusal is its error.
        /// </summary>
        public void Login(Authenticator authenticator)
        {
            SignIn((OAuth2Authenticator)authenticator);
        }

        static async void SignIn(OAuth2Authenticator authenticator)
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var state = Guid.NewGuid().ToString("N");
                    var authorize = await client.GetAsync(authenticator.AuthorizeUrl + "?response_type=code"
                        + "&client_id=" + Uri.EscapeDataString(authenticator.ClientId)
                        + "&redirect_uri=" + Uri.EscapeDataString(authenticator.RedirectUrl.ToString())
                        + "&scope=" + Uri.EscapeDataString(authenticator.Scope ?? string.Empty)
                        + "&state=" + state);
                    var redirect = authorize.Headers.Location;
                    if (redirect == null || !redirect.ToString().StartsWith(authenticator.RedirectUrl.ToString()))
                    {
                        authenticator.OnError("Sign-in refused: " + await authorize.Content.ReadAsStringAsync());
                        return;
                    }
                    var query = Query(redirect.Query);
                    if (!query.TryGetValue("code", out var code) || !query.TryGetValue("state", out var returned) || returned != state)
                    {
                        authenticator.OnError("Sign-in refused: " + redirect);
                        return;
                    }

                    var tokenResponse = await client.PostAsync(authenticator.AccessTokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["grant_type"] = "authorization_code",
                        ["code"] = code,
                        ["redirect_uri"] = authenticator.RedirectUrl.ToString(),
                        ["client_id"] = authenticator.ClientId,
                        ["client_secret"] = authenticator.ClientSecret ?? string.Empty
                    }));
                    var body = await tokenResponse.Content.ReadAsStringAsync();
                    if (!tokenResponse.IsSuccessStatusCode)
                    {
                        authenticator.OnError("Sign-in refused: " + body);
                        return;
                    }
                    var properties = JObject.Parse(body).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
                    authenticator.OnSucceeded(new Account(null, properties));
                }
            }
            catch (Exception e)
            {
                authenticator.OnError(e.Message);
            }
        }

        static Dictionary<string, string> Query(string query) =>
            query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty);
    }
}
