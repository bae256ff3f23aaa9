/*
 * Maps a raw MessageResponse to the matching IAgentResponse wrapper by payload type, then runs
 * that wrapper's Create. Callers therefore receive an already-populated object, or null.
 */
using System;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class ResponseFactory : IResponseFactory
    {
        public IAgentResponse GetAgentResponse(MessageResponse messageResponse)
        {
            IAgentResponse agentResponse = null;

            // A null response, a null payload, or an empty payload type all yield null without
            // calling HelperApi.
            if (messageResponse != null)
            {
                if (!string.IsNullOrEmpty(messageResponse?.Payload?.Type))
                {
                    switch (HelperApi.GetResponseType(messageResponse.Payload.Type))
                    {
                        case ResponseType.text_msg:
                            agentResponse = new TextMessageResponse(messageResponse);
                            break;
                        case ResponseType.text_and_button:
                            agentResponse = new TextButtonMessageResponse(messageResponse);
                            break;
                        // pick_list is recognised but yields null. Types with no case, such as
                        // text or article, also leave the result null.
                        case ResponseType.pick_list:
                            agentResponse = null;
                            break;
                        case ResponseType.article_list:
                            agentResponse = new HyperLinkArticalMessageResponse(messageResponse);
                            break;
                        case ResponseType.form:
                            agentResponse = new DisplayFormResponse(messageResponse);
                            break;
                        case ResponseType.ShowFeedback:
                            agentResponse = new FeedbackAction(messageResponse);
                            break;
                        case ResponseType.image_gallery:
                            agentResponse = new ImageGalleryResponse(messageResponse);
                            break;
                        case ResponseType.periodic_whisper_message:
                            agentResponse = new PeriodicMessageResponse(messageResponse);
                            break;
                    }
                }
            }

            // Create runs once, here. Exceptions it throws, such as NotSupportedException from an
            // article list holding a non-article action, reach the caller.
            agentResponse?.Create();

            return agentResponse;
        }
    }
}
