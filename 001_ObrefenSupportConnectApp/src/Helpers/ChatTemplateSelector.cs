/*
 * Chooses which chat cell draws each ChatMessage in a Xamarin.Forms list. Templates are built once
 * in the constructor and reused on each call. A message that carries an agent response is routed
 * by that response's message type first. Other messages are routed by their User text, then by a
 * shared URL path, then by the wait-time flag, with the outgoing cell as the fallback.
 */
using System;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;
using Obrefen.Support.ConnectApp.Views;
using Obrefen.Support.ConnectApp.Views.Cells;

namespace Obrefen.Support.ConnectApp.Helpers
{
    internal class ChatTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incomingDataTemplate;
        private readonly DataTemplate outgoingDataTemplate;
        private readonly DataTemplate userDataTemplate;
        private readonly DataTemplate confirmationDataTemplate;
        private readonly DataTemplate productlistDataTemplate;
        private readonly DataTemplate hyperLinkArticalsViewCell;
        private readonly DataTemplate statusViewCell;
        private readonly DataTemplate errorViewCell;
        private readonly DataTemplate webViewCellDatatTemplate;
        private readonly DataTemplate timeViewCellDataTemplate;
        private readonly DataTemplate suggestionViewCellDataTemplate;
        private readonly DataTemplate outgoingTextImageCell;
        private readonly DataTemplate imageBtnCell;

        /// <summary>
        /// Each cell type gets one DataTemplate here, so most selections return the same instance
        /// rather than building a new one for every row.
        /// </summary>
        public ChatTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
            userDataTemplate = new DataTemplate(typeof(UserInfoViewCell));
            confirmationDataTemplate = new DataTemplate(typeof(ConfirmationViewCell));
            productlistDataTemplate = new DataTemplate(typeof(ProductListViewCell));
            hyperLinkArticalsViewCell = new DataTemplate(typeof(HyperLinkArticalsViewCell));
            errorViewCell = new DataTemplate(typeof(ErrorViewCell));
            statusViewCell = new DataTemplate(typeof(StatusViewCell));
            webViewCellDatatTemplate = new DataTemplate(typeof(WebViewCell));
            timeViewCellDataTemplate = new DataTemplate(typeof(TimeViewCell));
            suggestionViewCellDataTemplate = new DataTemplate(typeof(SuggestionEntryViewCell));
            outgoingTextImageCell = new DataTemplate(typeof(OutgoingTextImageCell));
            imageBtnCell = new DataTemplate(typeof(TextWithImageViewCell));
        }

        /// <summary>
        /// Selects the template.
        /// </summary>
        /// <param name="item">The data containing the information about the template to choose.</param>
        /// <param name="container">The object to bind the template.</param>
        /// <returns>The selected template.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Anything that is not a ChatMessage, including null, gets no template.
            ChatMessage chatMessage = item as ChatMessage;
            if (chatMessage == null)
            {
                return null;
            }

            if (chatMessage.AgentResponse != null)
            {
                if (chatMessage.AgentResponse.MessageType == ResponseType.article_list)
                {
                    return hyperLinkArticalsViewCell;
                }
                else if (chatMessage.AgentResponse.MessageType == ResponseType.form)
                {
                    // The cast assumes a form-type response is a DisplayFormResponse, as
                    // ResponseFactory builds it; any other implementation would throw
                    // InvalidCastException here. Position Message2 gets the incoming cell, and
                    // every other position gets the user-info cell.
                    if (((DisplayFormResponse)chatMessage.AgentResponse).MessageSequencePosition == MessageSequence.Message2)
                    {
                        return incomingDataTemplate;
                    }
                    else
                    {
                        return userDataTemplate;
                    }
                }
                else if (chatMessage.AgentResponse.MessageType == ResponseType.text_msg)
                {
                    // Both casts assume a TextMessageResponse. Only a text_msg with ShowTextBox
                    // set and position Message2 gets the suggestion-entry cell. Any other text_msg
                    // falls through to the image_gallery check below and ends on the incoming
                    // cell.
                    if (((TextMessageResponse)chatMessage.AgentResponse).ShowTextBox && ((TextMessageResponse)chatMessage.AgentResponse).MessageSequencePosition == MessageSequence.Message2)
                    {
                        // Outside Android a new DataTemplate is built on every call, while Android
                        // reuses the cached one.
                        if (Device.RuntimePlatform != Device.Android)
                        {
                            return new DataTemplate(typeof(SuggestionEntryViewCell));
                        }
                        else
                        {
                            return suggestionViewCellDataTemplate;
                        }
                    }
                }

                // Reached by every agent type not returned above. image_gallery maps to the
                // image-button cell, and anything else, such as text_and_button or
                // periodic_whisper_message, maps to the incoming cell.
                if (chatMessage.AgentResponse.MessageType == ResponseType.image_gallery)
                {
                    return imageBtnCell;
                }
                else
                {
                    return incomingDataTemplate;
                }
            }

            // User text is matched with case-sensitive substring checks, and "System" is tested
            // before "Time". A User of "SystemTime" therefore gets a status or error cell, never
            // the time cell.
            if (!string.IsNullOrEmpty(chatMessage.User) && chatMessage.User.Contains("System"))
            {
                // Three failure statuses share the error cell; any other status uses the status
                // cell.
                if (chatMessage.OperationStatus == OperationStatus.MessageDeliveryFailed
                    || chatMessage.OperationStatus == OperationStatus.ChannelCreationFailed
                    || chatMessage.OperationStatus == OperationStatus.Failed)
                {
                    return errorViewCell;
                }
                else
                {
                    return statusViewCell;
                }
            }
            else if (!string.IsNullOrEmpty(chatMessage.User) && chatMessage.User.Contains("Time"))
            {
                return timeViewCellDataTemplate;
            }
            else if (!string.IsNullOrEmpty(chatMessage.SharedURLPath))
            {
                return outgoingTextImageCell;
            }
            else if (chatMessage.DisplayWaitTime)
            {
                return statusViewCell;
            }
            else
            {
                return outgoingDataTemplate;
            }
        }

    }
}
