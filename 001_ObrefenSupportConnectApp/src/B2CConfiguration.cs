/*
 * Holds the settings bound to AppConfig.B2CConfig, read from the nested JSON object under that
 * key.
 */
namespace Obrefen.Support.ConnectApp
{
    public class B2CConfiguration
    {
        public string AuthorityBase { get; set; }
        public string AuthoritySiginPolicy { get; set; }
        public string ClientID { get; set; }
        public string ResetPasswordPolicy { get; set; }
        public string RedirectUrl { get; set; }

    }
}
