/*
 * Deserializes an incoming chat message with Newtonsoft.Json. The top-level MessageResponse can
 * nest a Payload of action arrays and a CustomTextBox that controls a text box label, value,
 * auto-fill and entitlement. LiveAgent is a smaller shape with only message, from, initiator and
 * author. Each key is fixed by its JsonProperty string, except AgentCount.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class MessageResponse
    {
        [JsonProperty("payload")]
        public Payload Payload { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("botPrefix")]
        public string BotPrefix { get; set; }

        [JsonProperty("customTextBox")]
        public CustomTextBox CustomTextBox { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("initiatedBy")]
        public string InitiatedBy { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// No JsonProperty, so Newtonsoft uses the property name AgentCount itself as the key.
        /// </summary>
        public int AgentCount { get; set; }
    }

    public class Payload
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// An array of arrays, so the JSON must be a nested array, for example [[a, b], [c]] gives
        /// two inner arrays of lengths 2 and 1.
        /// </summary>
        [JsonProperty("actions")]
        public Actions[][] Actions { get; set; }
    }

    public class CustomTextBox
    {
        [JsonProperty("showTextboxName")]
        public bool ShowTextboxName { get; set; }

        [JsonProperty("showMessageboxName")]
        public bool ShowMessageboxName { get; set; }

        /// <summary>
        /// The JSON key is exactly textBoxLable; changing that string breaks binding, while the C#
        /// name is free.
        /// </summary>
        [JsonProperty("textBoxLable")]
        public string TextBoxLabel { get; set; }

        [JsonProperty("textBoxValue")]
        public string TextBoxValue { get; set; }

        /// <summary>
        /// Bool that stays false when the key is missing from the JSON.
        /// </summary>
        [JsonProperty("autoPopulate")]
        public bool AutoPopulate { get; set; }

        [JsonProperty("entitlement")]
        public string Entitlement { get; set; }
    }
    public class LiveAgent
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("initiatedBy")]
        public string InitiatedBy { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }
    }
}
