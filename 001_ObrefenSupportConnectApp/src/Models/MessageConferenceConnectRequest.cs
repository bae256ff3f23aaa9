/*
 * Serializes a conference connect message with Newtonsoft.Json. It shares its message, initiator,
 * country, language, bot token, user names, device type, product and queue keys with
 * MessageRequest. It drops the greeting flag and the device details, and adds from, type and
 * roomName. Wire names are mostly camelCase, while product_name and queue_name are snake_case, as
 * their JsonProperty strings fix.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class MessageConferenceConnectRequest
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

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("lastname")]
        public string LastName { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("queue_name")]
        public string QueueName { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Sent under the camelCase key roomName; the property can be renamed without changing the
        /// wire name.
        /// </summary>
        [JsonProperty("roomName")]
        public string RoomName { get; set; }
    }
}
