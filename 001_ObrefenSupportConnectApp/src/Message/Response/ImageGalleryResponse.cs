/*
 * Wraps an image_gallery MessageResponse and flattens every action in every group into
 * ButtonImageInfo entries pairing the action URL with its label. ChatTemplateSelector shows the
 * result with the image-button cell.
 */
using System;
using System.Collections.Generic;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class ImageGalleryResponse : IAgentResponse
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

        public List<ButtonImageInfo> ButtonImageList { get; set; }

        public ImageGalleryResponse(MessageResponse messageResponse)
        {
            response = messageResponse;
            ButtonImageList = new List<ButtonImageInfo>();
        }

        /// <summary>
        /// Unlike the article list, no action type is checked: every action becomes a button, and
        /// calling Create again appends duplicates.
        /// </summary>
        public void Create()
        {
            foreach (var ac in response.Payload.Actions)
            {
                foreach (var acInfo in ac)
                {
                    ButtonImageList.Add(new ButtonImageInfo
                    {
                        URL = acInfo.ActionUrl,
                        LabelTxt = acInfo.ActionLabel
                    });

                }
            }
        }
    }
}
