namespace Obrefen.Support.ConnectApp.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Agent response with respect to transfer info action.
    /// </summary>
    public class AgentResponse
    {
        /// <summary>
        /// Gets or sets content type.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Gets or sets actions.
        /// </summary>
        public List<Actions> actions { get; set; }
    }
}
