/*
 * Deserializes session timeout settings with Newtonsoft.Json. SessionTimeout wraps a data list of
 * SessionData entries. Each entry holds two inactivity alert values, an end-session value and a
 * periodic message interval. All of these are strings, so callers must parse any numbers
 * themselves.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class SessionTimeout
    {
        [JsonProperty("message")]
        public string message { get; set; }
        /// <summary>
        /// Kept as a string here, unlike the int statusCode in other response classes in this
        /// namespace.
        /// </summary>
        [JsonProperty("statusCode")]
        public string statusCode { get; set; }
        [JsonProperty("success")]
        public string success { get; set; }
        [JsonProperty("data")]
        public List<SessionData> data { get; set; }
    }

    public class SessionData
    {
        [JsonProperty("timeout_first_inactive_alert")]
        public string FirstTimeout
        {
            get; set;
        }

        [JsonProperty("timeout_second_inactive_alert")]
        public string SecondTimeout { get; set; }

        /// <summary>
        /// The key timout_end_session is matched exactly as spelled; the string must not be
        /// changed.
        /// </summary>
        [JsonProperty("timout_end_session")]
        public string TimeoutEndSession { get; set; }

        [JsonProperty("first_periodic_message")]
        public string PeriodicMessageInterval { get; set; }
    }
}
