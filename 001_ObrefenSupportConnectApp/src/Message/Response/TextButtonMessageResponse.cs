/*
 * Turns a text_and_button MessageResponse into display text plus a list of buttons. Create reads
 * every action in every group and sorts each one by its action type.
 */
using System;
using System.Collections.Generic;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class TextButtonMessageResponse : IAgentResponse
    {
        MessageResponse response;

        public string Text { get; set; }

        public string From => response.From;

        public ResponseType MessageType { get => HelperApi.GetResponseType(response.Payload.Type); }

        /// <summary>
        /// Initialised up front, so a reply with no button actions leaves an empty list. Calling
        /// Create again adds the buttons a second time.
        /// </summary>
        public List<Button> Buttons { get; set; } = new List<Button>();

        public TextButtonMessageResponse(MessageResponse messageResponse)
        {
            this.response = messageResponse;
        }

        public void Create()
        {
            foreach (var actionArray in response.Payload.Actions)
            {
                foreach (var action in actionArray)
                {
                    switch (HelperApi.GetResponseType(action.ActionType))
                    {
                        // Text labels are joined with newlines. For example, labels "Hi" then
                        // "Pick one" give "Hi\nPick one"; the first label adds no newline because
                        // Text starts null or empty.
                        case ResponseType.text:
                            {
                                if (!string.IsNullOrEmpty(Text))
                                {
                                    Text += "\n";
                                }
                                Text += action.ActionLabel;
                            }
                            break;
                        // Each button keeps its label and reply value and starts with IsClicked
                        // set to false. Action types other than text and text_as_btn are skipped
                        // without error.
                        case ResponseType.text_as_btn:
                            Buttons.Add(new Button
                            {
                                Action = new ButtonAction
                                {
                                    ActionLabel = action.ActionLabel,
                                    ActionToResponse = action.ActionToResponse
                                },
                                IsClicked = false
                            });
                            break;
                    }
                }
            }
        }
    }
}
