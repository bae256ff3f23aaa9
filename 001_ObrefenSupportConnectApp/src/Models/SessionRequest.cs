/*
 * Session request and response shapes, plus a picklist request body carrying only a language code.
 * None of these classes use JsonProperty, so JSON keys are the property names as written. The
 * response returns an identity, a message, several tokens and a list of TurnToken credentials.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class SessionRequest
    {
        public string device { get; set; }

        public string identity { get; set; }

        public string emailId { get; set; }

        public string country { get; set; }

        public string language { get; set; }

        /// <summary>
        /// Snake_case like queue_name, while the other keys are single lowercase words.
        /// </summary>
        public string auth_token { get; set; }

        public string queue_name { get; set; }

    }

    public class PickListRequestBody
    {
        public string lang_code { get; set; }
    }

    public class SessionResponse
    {
        public string identity { get; set; }

        public string message { get; set; }

        public string token { get; set; }

        public string botToken { get; set; }

        public string audioToken { get; set; }

        public string audiocapToken { get; set; }

        /// <summary>
        /// A list, so a response may carry zero or more TurnToken entries; a missing key leaves it
        /// null.
        /// </summary>
        public System.Collections.Generic.List<TurnToken> turnToken { get; set; }
    }

    /// <summary>
    /// Holds both url and urls plus a username and credential. Either url field may be absent in a
    /// given response and stay null.
    /// </summary>
    public class TurnToken
    {
        public string url { get; set; }

        public string urls { get; set; }

        public string username { get; set; }

        public string credential { get; set; }
    }
}
