/*
 * Holds the settings bound to AppConfig.ForgerockConfig, read from the nested JSON object under
 * that key. Client IDs and redirect URLs come as separate iOS and Android values, so one config
 * resource serves both platforms.
 */
namespace Obrefen.Support.ConnectApp
{
    public class ForgerockConfiguration
    {
        public string AppName { get; set; }
        public string IOSClientId { get; set; }
        public string AndroidClientId { get; set; }
        public string Scope { get; set; }
        public string AuthorizeUrl { get; set; }
        public string AccessTokenUrl { get; set; }        
        public string SecretKey { get; set; }
        public string IOSRedirectUrl { get; set; }
        public string AndroidRedirectUrl { get; set; }
        public string TestTokenId { get; set; }
        public string LogoutUrl { get; set; }

    }
}
