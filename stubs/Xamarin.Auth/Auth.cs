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
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// On a phone this opens the provider's sign-in page in the browser. There is no browser
        /// here, so nobody signs in and the authenticator reports that.
        /// </summary>
        public void Login(Authenticator authenticator)
        {
            authenticator.OnError("Not signed in: there is no browser to show the sign-in page.");
        }
    }
}
