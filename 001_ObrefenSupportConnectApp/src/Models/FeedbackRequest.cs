/*
 * Serializes a feedback submission with Newtonsoft.Json, mapping each property to an upper-case
 * JSON key. The keys cover the session, channel, device, email, time, user names, platform,
 * manufacturer, browser, comment, numeric rating and task queue id. Only the JsonProperty strings
 * decide the wire names, so C# properties can be renamed without changing the payload.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    [JsonObject]
    public class FeedbackRequest
    {
        [JsonProperty("SESSION_ID")]
        public string SessionId { get; set; }

        [JsonProperty("FEEDBACK_CHANNEL")]
        public string FeedbackChannel { get; set; }

        [JsonProperty("DEVICE")]
        public string Device { get; set; }

        [JsonProperty("EMAIL_ADDRESS")]
        public string Email { get; set; }

        /// <summary>
        /// A string rather than a DateTime, so the caller decides the date format that is sent.
        /// </summary>
        [JsonProperty("FEEDBACK_DATETIME")]
        public string FeedbackDateTime { get; set; }

        [JsonProperty("USERNAME")]
        public string UserName { get; set; }

        [JsonProperty("FIRSTNAME")]
        public string FirstName { get; set; }

        [JsonProperty("LASTNAME")]
        public string LastName { get; set; }

        [JsonProperty("PLATFORM")]
        public string Platform { get; set; }

        [JsonProperty("MANUFACTURER")]
        public string Manufacturer { get; set; }

        [JsonProperty("BROWSER_NAME")]
        public string BrowserName { get; set; }

        [JsonProperty("FEEDBACK_COMMENT")]
        public string FeedbackComment { get; set; }

        /// <summary>
        /// Int with no nullability, so an unset rating serializes as 0 under Newtonsoft's default
        /// settings.
        /// </summary>
        [JsonProperty("CUSTOMER_RATING")]
        public int CustomerRating { get; set; }

        [JsonProperty("TASKQUEUE_SID")]
        public string TaskQueueSid { get; set; }
    }
}
