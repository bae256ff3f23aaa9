/*
 * Serializes an outgoing chat message with Newtonsoft.Json. It carries the text, the initiator,
 * locale, bot token and user names. It also carries device type, model, platform, manufacturer,
 * and OS language and country. Mixed camelCase and snake_case keys come from the JsonProperty
 * strings, so renaming a C# property does not change the wire name.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class MessageRequest
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("initiatedBy")]
        public string InitiatedBy { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("botToken")]
        public string BotToken { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// A string, not a bool, so it is sent as a JSON string value.
        /// </summary>
        [JsonProperty("requireGreetingMsg")]
        public string RequireGreetingMsg { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("lastname")]
        public string LastName { get; set; }

        /// <summary>
        /// Snake_case keys here, unlike the camelCase keys around them; the strings must stay as
        /// written to match the payload.
        /// </summary>
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("queue_name")]
        public string QueueName { get; set; }

        [JsonProperty("deviceModel")]
        public string DeviceModel { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("osLanguage")]
        public string OsLanguage { get; set; }

        [JsonProperty("osCountry")]
        public string OsCountry { get; set; }
    }
}
