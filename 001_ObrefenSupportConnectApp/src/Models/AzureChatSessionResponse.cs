namespace Obrefen.Support.ConnectApp.Models
{
    /// <summary>
    /// Contains chat details.
    /// </summary>
    public class AzureChatSessionResponse
    {
        /// <summary>
        /// Gets or sets authentication token.
        /// </summary>
        /// <value>The token.</value>
        public string token { get; set; }

        /// <summary>
        /// Gets or sets time.
        /// </summary>
        /// <value>The expires_in.</value>
        public string expires_in { get; set; }

        /// <summary>
        /// Gets or sets the conversation identifier.
        /// </summary>
        /// <value>The conversationid.</value>
        public string conversationId { get; set; }
    }
}
