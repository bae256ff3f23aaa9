/*
 * Turns an article_list MessageResponse into ArticleListAction entries. Each entry carries
 * document fields from the reply's actions, plus fixed values that feed ICoveoService click and
 * view reporting. ResponseFactory calls Create once, right after construction.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;

namespace Obrefen.Support.ConnectApp.Message.Response
{
    public class HyperLinkArticalMessageResponse : IAgentResponse
    {
        MessageResponse response;

        public string From => response.From;

        public ResponseType MessageType { get => HelperApi.GetResponseType(response.Payload.Type); }

        /// <summary>
        /// Initialised up front, so a payload with no actions leaves an empty list rather than
        /// null. A second Create call appends duplicates.
        /// </summary>
        public List<ArticleListAction> articalListActions { get; set; } = new List<ArticleListAction>();

        public HyperLinkArticalMessageResponse(MessageResponse messageResponse)
        {
            this.response = messageResponse;
        }

        /// <summary>
        /// Walks every action in every group in order, so entry order follows the payload.
        /// </summary>
        public void Create()
        {
            foreach (var actionArray in response.Payload.Actions)
            {
                foreach (var action in actionArray)
                {
                    if (HelperApi.GetResponseType(action.ActionType) == ResponseType.article)
                    {
                        // language is "en" on an unknown platform; otherwise it is the
                        // DebugCountryCode preference, defaulting to "en". A header longer than 50
                        // characters is cut to 49 plus "...". For example, 60 characters become
                        // 52, while exactly 50 stays whole. A null header throws.
                        articalListActions.Add(new ArticleListAction()
                        {
                            documentPosition = action.DocumentPosition,
                            documentTitle = action.ActionHeader,
                            documentUri = action.DocumentUri,
                            documentUrl = action.ActionUrl,
                            documentUriHash = action.DocumentUriHash,
                            originLevel1 = "VACE article search",
                            originLevel2 = "Support articles",
                            contentIDKey = action.ContentIDKey,
                            contentIDValue = action.ContentIDValue,
                            sourceName = action.SourceName,
                            searchQueryUid = action.SearchQueryUid,
                            username = "",
                            language = DeviceInfo.Platform != DevicePlatform.Unknown ? Preferences.Get("DebugCountryCode", "en") : "en",
                            userAgent = Device.Idiom.ToString(),
                            Anonymous = "false",
                            actionCause = "documentOpen",
                            ActionLabel = action.ActionLabel,
                            ActionToResponse = action.ActionToResponse,
                            documentShortTitle = action.ActionHeader.Length > 50 ? action.ActionHeader.Substring(0, 49) + "..." : action.ActionHeader
                        });
                    }
                    else
                    {
                        // Any non-article action aborts Create with the action type as the
                        // message. Entries added before it stay in the list, and the exception
                        // propagates out of ResponseFactory.
                        throw new NotSupportedException(action.ActionType);
                    }
                }
            }
        }
    }
}
