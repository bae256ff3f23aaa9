/*
 * Holds login fields: api key, username, password and application name.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class LoginAuthCredentials
    {
        public string apiKey { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string application { get; set; }
    }
}
