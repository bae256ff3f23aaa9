namespace Obrefen.Support.ConnectApp.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Contains action details.
    /// </summary>
    public class Actions
    {
        /// <summary>
        /// Gets or sets Action type.
        /// </summary>
        [JsonProperty("actionType")]
        public string ActionType { get; set; }

        /// <summary>
        /// Gets or sets action to response.
        /// </summary>
        [JsonProperty("actionToResponse")]
        public string ActionToResponse { get; set; }

        /// <summary>
        /// Gets or sets action label.
        /// </summary>
        [JsonProperty("actionLabel")]
        public string ActionLabel { get; set; }

        /// <summary>
        /// Gets or sets action Url.
        /// </summary>
        [JsonProperty("actionUrl")]
        public string ActionUrl { get; set; }

        /// <summary>
        /// Gets or sets action Url type.
        /// </summary>
        [JsonProperty("actionUrlType")]
        public string ActionUrlType { get; set; }

        /// <summary>
        /// Gets or sets action header.
        /// </summary>
        [JsonProperty("actionHeader")]
        public string ActionHeader { get; set; }

        /// <summary>
        /// Gets or sets action style.
        /// </summary>
        [JsonProperty("actionStyle", NullValueHandling = NullValueHandling.Ignore)]
        public string ActionStyle { get; set; }

        /// <summary>
        /// Gets or sets document position.
        /// </summary>
        [JsonProperty("documentPosition")]
        public string DocumentPosition { get; set; }

        /// <summary>
        /// Gets or sets document Url.
        /// </summary>
        [JsonProperty("documentUri")]
        public string DocumentUri { get; set; }

        /// <summary>
        /// Gets or sets document url hash.
        /// </summary>
        [JsonProperty("documentUriHash")]
        public string DocumentUriHash { get; set; }

        /// <summary>
        /// Gets or sets query id.
        /// </summary>
        [JsonProperty("searchQueryUid")]
        public string SearchQueryUid { get; set; }

        /// <summary>
        /// Gets or sets source.
        /// </summary>
        [JsonProperty("sourceName")]
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets content Id key.
        /// </summary>
        [JsonProperty("contentIDKey")]
        public string ContentIDKey { get; set; }

        /// <summary>
        /// Gets or sets content Id value.
        /// </summary>
        [JsonProperty("contentIDValue")]
        public string ContentIDValue { get; set; }
    }
}
