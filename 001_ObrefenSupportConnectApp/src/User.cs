/*
 * Maps a JSON user profile onto User, binding the snake_case keys email, given_name, phone_no and
 * family_name through JsonProperty names.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp
{
    [JsonObject]
    public class User
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        [JsonProperty("phone_no")]
        public string PhoneNo { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        [JsonProperty("preferredLanguage")]
        public string PreferredLanguage { get; set; }
        /// <summary>
        /// Has no attribute, so Json.NET binds it to a key named JwtToken, matched
        /// case-insensitively.
        /// </summary>
        public string JwtToken { get; set; }
    }
}
