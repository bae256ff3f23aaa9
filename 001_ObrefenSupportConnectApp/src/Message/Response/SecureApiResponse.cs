/*
 * Deserialization shape whose snake_case property names match the JSON fields. Every value,
 * including the expiry fields, is kept as a string.
 */
namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class SecureApiResponse
    {
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string ext_expires_in { get; set; }
        public string expires_on { get; set; }
        public string not_before { get; set; }
        public string resource { get; set; }
        public string access_token { get; set; }
    }
}
