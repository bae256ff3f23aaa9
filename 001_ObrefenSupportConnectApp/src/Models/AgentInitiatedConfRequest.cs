/*
 * Holds a request raised by an agent, read from JSON by Newtonsoft.Json: a message payload plus
 * strings for who initiated it, author, sender, type and room name.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    using System;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Contains message and other details about request coming from agent
    /// </summary>
    public class AgentInitiatedConfRequest
    {
        /// <summary>
        /// The JSON key "message" maps onto a Payload object, while every other key here maps to a
        /// plain string.
        /// </summary>
        [JsonProperty("message")]
        public Payload Message { get; set; }

        [JsonProperty("initiatedBy")]
        public string InitiatedBy { set; get; }

        [JsonProperty("author")]
        public string Author { set; get; }

        [JsonProperty("from")]
        public string From { set; get; }

        [JsonProperty("type")]
        public string Type { set; get; }

        [JsonProperty("roomName")]
        public string RoomName { set; get; }
    }
}
