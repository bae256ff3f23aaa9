/*
 * Wraps the MessageResponse that ResponseFactory maps for periodic_whisper_message, reading sender
 * and type from it on every access. Create does nothing, and ChatTemplateSelector routes this type
 * to the incoming cell.
 */
using System;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class PeriodicMessageResponse : IAgentResponse
    {
        MessageResponse response;

        public string Text { get; set; }

        public string From => response.From;

        public ResponseType MessageType { get => HelperApi.GetResponseType(response.Payload.Type); }

        /// <summary>
        /// Reads the first action of the first group. It throws if Actions or that group is null or
        /// empty.
        /// </summary>
        public string ActionToResponse => response.Payload.Actions[0][0].ActionToResponse;
        public MessageSequence MessageSequencePosition { get; set; }

        public PeriodicMessageResponse(MessageResponse messageResponse)
        {
            this.response = messageResponse;
        }

        public void Create()
        {
        }
    }
}
