/*
 * Holds one chat entry for display. It carries the text, the sender, optional receive time, sender
 * name, email, bubble colour, a shared path and a wait-time flag. It also links back to the page
 * view model, an operation status, an agent response and an agent count.
 */
using System;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Interface;

namespace Obrefen.Support.ConnectApp.Models
{
    public class ChatMessage
    {
        public string Text { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Nullable, so an entry without a receive time holds null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? ReceivedTime { get; set; }

        public ChatPageViewModel ChatPageViewModel { get; set; }

        public OperationStatus OperationStatus { get; set; }

        public IAgentResponse AgentResponse { get; set; }

        public int AgentCount { get; set; }

        /// <summary>
        /// Starts as an empty string, so readers get "" rather than null when no colour was set.
        /// </summary>
        public String ChatBubbleColor { get; set; } = "";

        public string UserName { get; set; }

        public string EmailId { get; set; }

        /// <summary>
        /// Async callback taking a string; it stays null until something assigns it, so invoke it
        /// only after a null check.
        /// </summary>
        public Func<string, System.Threading.Tasks.Task> Execute { get; set; }
        public string SharedURLPath { get; set; }
        public bool DisplayWaitTime { get; set; }
    }
}
