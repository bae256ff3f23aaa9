/*
 * Turns raw chat-channel text into chat bubbles on a ChatPageViewModel and builds the JSON strings
 * the app sends back. ProcessMessage sorts each incoming string by the keys it contains: bot JSON,
 * agent-started video or audio conference requests, agent JSON, or plain text. It rewraps agent
 * JSON and plain text into the same payload JSON as bot messages, so OnMessageRecived can turn
 * them into bubbles through one ResponseFactory path. Every bubble is inserted at index 0 of the
 * view model's Messages, so the collection is kept newest-first. OnSuccess reacts to channel
 * status callbacks, while the static builders serialize the conference, decline and customer-left
 * requests that GetMessageRequest later passes through unchanged. The second namespace holds plain
 * property bags used by those responses.
 */
using Autofac;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.Services.Helpers;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Views;

namespace Obrefen.Support.ConnectApp.Message
{
    /// <summary>
    /// Receives the callbacks of ITwilioMessage (errors, status, success, incoming messages) and
    /// writes their results into the ChatPageViewModel given at construction.
    /// </summary>
    public class TwilioChatMessage : ITwilioMessage
    {
        /// <summary>
        /// Resolves the chat, video, audio and configuration services. Several methods bypass it
        /// and call the Xamarin DependencyService or App.Container directly, so replacing this
        /// field does not change those calls.
        /// </summary>
        private readonly IDependencyService _dependencyService;
        /// <summary>
        /// Target of every bubble this instance inserts. OnError and the conference branches of
        /// ProcessMessage resolve a ChatPageViewModel from App.Container instead of using this
        /// field.
        /// </summary>
        private ChatPageViewModel ChatPageViewModel;
        /// <summary>
        /// Chains to the main constructor with a DependencyServiceWrapper as the resolver.
        /// </summary>
        public TwilioChatMessage(ChatPageViewModel chatPageViewModel) : this(chatPageViewModel, new Helpers.DependencyServiceWrapper())
        {
        }

        /// <summary>
        /// Set when the instance is built. OnSuccess subtracts it from the time of UserAdded to
        /// report ChannelCreationTime in debug log level.
        /// </summary>
        private DateTime Start { get; set; } = DateTime.Now;
        /// <summary>
        /// Overwritten by each OnMessageRecived call that gets a response type, before any bubble
        /// reads it. It is therefore only the color of the latest message.
        /// </summary>
        private string _chatBubbleColor { get; set; } = "";

        public TwilioChatMessage(ChatPageViewModel chatPageViewModel, IDependencyService dependencyService)
        {
            ChatPageViewModel = chatPageViewModel;
            _dependencyService = dependencyService;
        }
        #region Interface methods

        /// <summary>
        /// The status argument is ignored. The error text becomes the analytics event name, the
        /// loading dialog is closed and the generic error is shown.
        /// </summary>
        public void OnError(OperationStatus status, string error)
        {
            Analytics.TrackEvent(error);
            App.Dialogs.HideLoading();
            App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
        }

        /// <summary>
        /// Maps the response through ResponseFactory and then branches on MessageType. Only the
        /// branches that set messageFromBot lead to an agent bubble at the end. ShowFeedback and
        /// periodic_whisper_message do their own work and then stop at the empty-text check.
        /// </summary>
        public void OnMessageRecived(MessageResponse messageResponse)
        {
            IResponseFactory responseFactory = new ResponseFactory();

            if (messageResponse != null)
            {
                var messageFromBot = "";
                // A null result from the factory means an unrecognized response, and nothing is
                // shown for it.
                var messageResponseType = responseFactory.GetAgentResponse(messageResponse);
                if (messageResponseType != null)
                {

                    // The first sender other than the fixed support-agent literal becomes
                    // FirstAgentName. Once IsFirstAgent is set, later agents never replace it.
                    if (!ChatPageViewModel.IsFirstAgent && !messageResponseType.From.Equals("Obrefen's Support Agent"))
                    {
                        ChatPageViewModel.FirstAgentName = messageResponseType.From;
                        ChatPageViewModel.IsFirstAgent = true;
                    }

                    // Example: the first agent "A" gets Red and a later agent "B" gets Blue. When
                    // "A" writes again it is Red again. The fixed support-agent sender is always
                    // Red.
                    if (ChatPageViewModel.FirstAgentName.Equals(messageResponseType.From) || messageResponseType.From.Equals("Obrefen's Support Agent"))
                    {
                        _chatBubbleColor = "Red";
                    }
                    else
                    {
                        _chatBubbleColor = "Blue";
                    }
                    // For text_and_button, the button data stays in AgentResponse and only the
                    // text becomes the bubble text.
                    if (messageResponseType.MessageType == ResponseType.text_and_button)
                    {
                        messageFromBot = ((TextButtonMessageResponse)messageResponseType).Text;
                    }
                    else if (messageResponseType.MessageType == ResponseType.text_msg)
                    {
                        messageFromBot = ((TextMessageResponse)messageResponseType).Text;
                        // The ?. operators cover a null Payload or Actions. The indexers need at
                        // least one action row holding one action. When that first label is
                        // "Audio/Video ended", the localized AudioVideoEndedMessage replaces the
                        // text.
                        if (messageResponse?.Payload?.Actions?[0][0].ActionLabel == "Audio/Video ended") messageFromBot = AppResources.AudioVideoEndedMessage;
                        else messageFromBot = ((TextMessageResponse)messageResponseType).Text;

                    }
                    else if (messageResponseType.MessageType == ResponseType.article_list)
                    {
                        // An article list without actions returns early. No bubble is added and no
                        // earlier timestamps are cleared.
                        if (((HyperLinkArticalMessageResponse)messageResponseType).articalListActions.Count == 0)
                        {
                            return;
                        }
                        // The bubble text is the sender name, and the articles themselves travel
                        // in AgentResponse.
                        messageFromBot = ((HyperLinkArticalMessageResponse)messageResponseType).From;
                    }
                    else if (messageResponseType.MessageType == ResponseType.form)
                    {
                        messageFromBot = ((DisplayFormResponse)messageResponseType).From;
                    }
                    else if (messageResponseType.MessageType == ResponseType.ShowFeedback)
                    {
                        // A null UserCount makes this comparison false, so in that case no popup
                        // opens. A count of 2 or fewer opens the feedback popup only when ChatPage
                        // is on top of the navigation stack. The push is not awaited.
                        if (_dependencyService.Resolve<ITwilioTextChat>()?.UserCount <= 2)
                        {
                            var pages = ChatPageViewModel?.Navigation?.NavigationStack;
                            if (pages != null && pages.Count > 0)
                            {
                                var currentPage = pages[pages.Count - 1];
                                if (currentPage.GetType() == typeof(ChatPage))
                                {
                                    PopupNavigation.Instance.PushAsync(new FeedBackView(), true);
                                }

                            }
                        }
                    }
                    else if (messageResponseType.MessageType == ResponseType.image_gallery)
                    {
                        // The gallery's button images are handed to the view model, and the bubble
                        // text is the sender name.
                        messageFromBot = ((ImageGalleryResponse)messageResponseType).From;
                        ChatPageViewModel.ButtonImageInfo = (messageResponseType as ImageGalleryResponse)?.ButtonImageList;
                    }
                    else if (messageResponseType.MessageType == ResponseType.periodic_whisper_message)
                    {
                        // This bubble is posted under App.User with DisplayWaitTime set.
                        // messageFromBot stays empty, so the method returns right after it.
                        ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                        {
                            Text = ((PeriodicMessageResponse)messageResponseType).ActionToResponse,
                            User = App.User,
                            ChatPageViewModel = ChatPageViewModel,
                            ReceivedTime = DateTime.Now,
                            DisplayWaitTime = true
                        });
                    }

                    // An empty Text on a text message also ends here, with no bubble.
                    if (string.IsNullOrEmpty(messageFromBot)) return;
                    // Every bubble not from "Me" loses its time, so among those only the bubble
                    // inserted next carries a ReceivedTime.
                    foreach (var chatMessage in ChatPageViewModel?.Messages)
                    {
                        if (chatMessage.User != "Me")
                            chatMessage.ReceivedTime = null;
                    }

                    {
                        // Execute lets the bubble open links through the view model's in-app
                        // browser handler.
                        ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                        {
                            Text = messageFromBot,
                            User = messageResponse.From,
                            AgentResponse = messageResponseType,
                            AgentCount = (int)_dependencyService.Resolve<ITwilioTextChat>()?.UserCount,
                            ChatBubbleColor = _chatBubbleColor,
                            ChatPageViewModel = ChatPageViewModel,
                            Execute = ChatPageViewModel.OnNavigateToInAppBrowser,
                            ReceivedTime = DateTime.Now
                        });


                        if (messageResponseType.MessageType == ResponseType.text_msg)
                        {
                            var textBoxMessageResponse = (TextMessageResponse)responseFactory.GetAgentResponse(messageResponse);
                            // A text message that asks for a text box gets a second bubble from
                            // its own copy of the response, marked Message2, so the first bubble
                            // keeps its place.
                            if (textBoxMessageResponse.ShowTextBox)
                            {

                                // Both bubbles carry the same Text. Only the
                                // MessageSequencePosition of their AgentResponse tells them apart.
                                textBoxMessageResponse.MessageSequencePosition = MessageSequence.Message2;
                                //Generate a message bubble.
                                ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                                {
                                    Text = messageFromBot,
                                    User = messageResponse.From,
                                    AgentResponse = textBoxMessageResponse,
                                    AgentCount = (int)_dependencyService.Resolve<ITwilioTextChat>()?.UserCount,
                                    ChatBubbleColor = _chatBubbleColor,
                                    ChatPageViewModel = ChatPageViewModel,
                                    Execute = ChatPageViewModel.OnNavigateToInAppBrowser,
                                    ReceivedTime = DateTime.Now
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first matching else-if branch wins. Strings containing "botToken" are dropped
        /// without raising the event. The two call branches that start a call return before the
        /// event. Every other path raises it, with an empty MessageResponse when no branch replaced
        /// the initial one.
        /// </summary>
        public void ProcessMessage(string message, ITwilioTextChat twilioTextChat, Action<MessageReceivedEventArgs> raiseEvent)
        {

            // An empty string is logged with the channel SID and skipped. No event is raised for
            // it.
            if (string.IsNullOrEmpty(message))
            {
                Analytics.TrackEvent($"Empty message received. Channel SID = {twilioTextChat.GetChannelSid()}");
                return;
            }

            try
            {
                var messageResponse = new MessageResponse();

                if (!string.IsNullOrEmpty(message) && !message.Contains("botToken"))
                {
                    if (message.Contains("botPrefix"))
                    {
                        // A string that has "botPrefix" but is not valid JSON skips to the event
                        // with the blank response.
                        if (HelperApi.IsValidJson(message))
                        {
                            messageResponse = JsonConvert.DeserializeObject<MessageResponse>(message);
                            // Entitlement is copied only when it is non-empty, so an earlier value
                            // survives messages that leave it out.
                            if (!string.IsNullOrEmpty(messageResponse?.CustomTextBox?.Entitlement))
                            {
                                ChatPageViewModel.EntitlementType = messageResponse?.CustomTextBox?.Entitlement;
                            }

                            OnMessageRecived(messageResponse);
                            // The prefix is updated after the bubble is built and takes whatever
                            // the message carried, which can be null.
                            twilioTextChat.SetBotPrefix(messageResponse?.BotPrefix);
                        }
                    }
                    else if (message.Contains("iSolveWebChannelvideo") && string.IsNullOrEmpty(_dependencyService.Resolve<ITwilioVideoChat>().RoomName))
                    {
                        // This branch only runs while the video service has no RoomName. Once
                        // GetConfRoomCreationMessage sets one, later video requests fall through
                        // to the event.
                        if (HelperApi.IsValidJson(message))
                        {
                            var request = JsonConvert.DeserializeObject<AgentInitiatedConfRequest>(message);
                            if (request != null && !string.IsNullOrEmpty(request.RoomName))
                            {
                                // The third argument is true when Type contains "AUDIO" in any
                                // case. For example, "audio" gives true and "video" gives false. A
                                // null Type throws and ends in the catch block below.
                                App.Container.Resolve<ChatPageViewModel>().InitiateConferenceCall(request.Author, request.RoomName, request.Type.ToUpper().Contains("AUDIO"));
                                return;
                            }

                        }
                    }
                    else if (message.Contains("iSolveWebChannelaudio") && string.IsNullOrEmpty(_dependencyService.Resolve<ITwilioAudioCall>().ConferenceId))
                    {
                        // While AudioOverVideoEnabled is set, an audio request starts nothing and
                        // only raises the event. It also needs the audio service's ConferenceId to
                        // be empty.
                        if (HelperApi.IsValidJson(message) && !App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
                        {
                            var request = JsonConvert.DeserializeObject<AgentInitiatedConfRequest>(message);
                            if (request != null && !string.IsNullOrEmpty(request.RoomName))
                            {
                                App.Container.Resolve<ChatPageViewModel>().InitiateAudioConf(request.Author, request.RoomName);
                                return;
                            }


                        }
                    }
                    else if (message.Contains("initiatedBy") && !message.Contains("roomName") && HelperApi.IsValidJson(message))
                    {
                        // Only senders equal to "Agent" are rewrapped. Any other sender's
                        // deserialized response goes to the event as it is, with no bubble.
                        messageResponse = JsonConvert.DeserializeObject<MessageResponse>(message);
                        if (messageResponse.From == "Agent")
                        {
                            // A missing type defaults to a plain text message.
                            if (messageResponse.Type == null)
                            {
                                messageResponse.Type = "text_msg";
                            }

                            // Rebuilds the agent message into the payload shape OnMessageRecived
                            // reads. The Message becomes both actionToResponse and actionLabel,
                            // Author becomes the sender, and the message box is switched on.
                            // JsonString escapes each value, so He said "hi" is spliced in as "He
                            // said \"hi\"".
                            string json = "{\"payload\":{\"type\":" + JsonString(messageResponse.Type) + ",\"actions\":[[{\"actionType\":\"text\",\"actionToResponse\":" + JsonString(messageResponse.Message)
                            + ",\"actionLabel\":" + JsonString(messageResponse.Message) + "}]]},\"from\":" + JsonString(messageResponse.Author) + ",\"botPrefix\":\"\",\"showProductName\":\"false\",\"customTextBox\":{\"showMessageboxName\":\"true\",\"showTextboxName\":\"false\",\"autoPopulate\":\"false\"}}";
                            messageResponse = JsonConvert.DeserializeObject<MessageResponse>(json);
                            // The bot prefix is not touched for agent messages, but attachments
                            // are enabled.
                            ChatPageViewModel.ShouldDisplayAttachment = true;
                            OnMessageRecived(messageResponse);
                        }
                    }
                    else if (!HelperApi.IsValidJson(message))
                    {
                        // Text that is not JSON and has none of the keys is wrapped as text_msg
                        // from a fixed live-agent sender. Valid JSON with none of the keys skips
                        // straight to the event with the blank response.
                        string json = "{\"payload\":{\"type\":\"text_msg\",\"actions\":[[{\"actionType\":\"text\",\"actionToResponse\":" + JsonString(message) + ",\"actionLabel\":" + JsonString(message) + "}]]},\"from\":\"Obrefen Live Agent\",\"botPrefix\":\"\",\"showProductName\":\"false\"}";
                        messageResponse = JsonConvert.DeserializeObject<MessageResponse>(json);

                        OnMessageRecived(messageResponse);
                        // The wrapper's empty botPrefix clears any prefix set by an earlier bot
                        // message.
                        twilioTextChat.SetBotPrefix(messageResponse.BotPrefix);
                    }

                    var messageReceivedEventArgs = new MessageReceivedEventArgs { Message = messageResponse };
                    // raiseEvent may be null, in which case nothing is notified.
                    raiseEvent?.Invoke(messageReceivedEventArgs);
                }

            }
            catch (Exception ex)
            {
                // Every failure is reported with the channel SID and the raw text. Only
                // NotSupportedException propagates to the caller, and all other exceptions are
                // swallowed here.
                Crashes.TrackError(ex);

                Analytics.TrackEvent($"Invalid Message Received.",
                    new Dictionary<string, string> { { "Channel SID", twilioTextChat.GetChannelSid() }, { "Message", message } });

                if (ex is NotSupportedException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Conference and decline JSON passes through as it is. Other text is trimmed, prefixed and
        /// wrapped in a MessageRequest chosen by FeedbackChannel. When FeedbackChannel is neither
        /// "VA" nor "LA", the default MessageRequest from the first line is serialized without the
        /// text.
        /// </summary>
        public string GetMessageRequest(string message, string botprefix, bool nlp, bool requireGreetingMsg = false)
        {
            var messageRequest = new MessageRequest();
            var configManager = _dependencyService.Resolve<IConfigurationManager>();
            var clientVConfRoonName = configManager.AppConfig.ClientVConfRoonName;
            var clientAudioConfId = configManager.AppConfig.ClientAudioConfId;

            // Any string containing the configured room-name prefix and parsing as JSON is treated
            // as a conference request built by GetConfRoomCreationMessage.
            if (message.Contains(clientVConfRoonName) && HelperApi.IsValidJson(message))
            {
                return message;
            }
            if (message.Contains(clientAudioConfId) && HelperApi.IsValidJson(message))
            {
                return message;
            }

            // These types come from GetMessageWhenAudioVideoDecline.
            if (message.Contains("audioDecline") || message.Contains("videoDecline"))
            {
                if (HelperApi.IsValidJson(message))
                {
                    return message;
                }
            }

            var _twilioChatSvc = App.Container.Resolve<ITwilioChatSvc>();
            var breadCrumbData = _twilioChatSvc.GetBreadCrumbData();

            // The text is trimmed before the prefix test. Example: prefix "X:" with " hi " gives
            // "X:hi". A message already containing the prefix anywhere is left without a second
            // one.
            message = message.Trim();



            if (!string.IsNullOrEmpty(botprefix) && !message.Contains(botprefix))
            {
                message = botprefix + message;
            }
            // The "VA" request carries the session's BotToken. The "LA" request is otherwise the
            // same but has no token.
            if (Constants.FeedbackChannel.Equals("VA"))
            {

                messageRequest = new MessageRequest
                {
                    Message = message,
                    Country = breadCrumbData.Country,
                    InitiatedBy = "mobile",
                    Language = breadCrumbData.Language,
                    UserName = _twilioChatSvc.SessionResponse?.identity,
                    BotToken = _twilioChatSvc.SessionResponse?.botToken,
                    RequireGreetingMsg = requireGreetingMsg ? "true" : "false",
                    DeviceType = Device.Idiom.ToString(),
                    FirstName = breadCrumbData.FirstName,
                    LastName = breadCrumbData.LastName,
                    Manufacturer = breadCrumbData.Manufacturer,
                    OsCountry = breadCrumbData.OsCountry,
                    OsLanguage = breadCrumbData.OsLanguage,
                    Platform = breadCrumbData.Platform,
                    DeviceModel = breadCrumbData.DeviceModel,
                };
            }
            else if (Constants.FeedbackChannel.Equals("LA"))
            {
                messageRequest = new MessageRequest
                {
                    Message = message,
                    Country = breadCrumbData.Country,
                    InitiatedBy = "mobile",
                    Language = breadCrumbData.Language,
                    UserName = _twilioChatSvc.SessionResponse?.identity,
                    RequireGreetingMsg = requireGreetingMsg ? "true" : "false",
                    DeviceType = Device.Idiom.ToString(),
                    FirstName = breadCrumbData.FirstName,
                    LastName = breadCrumbData.LastName,
                    Manufacturer = breadCrumbData.Manufacturer,
                    OsCountry = breadCrumbData.OsCountry,
                    OsLanguage = breadCrumbData.OsLanguage,
                    Platform = breadCrumbData.Platform,
                    DeviceModel = breadCrumbData.DeviceModel,
                };
            }

            return JsonConvert.SerializeObject(messageRequest);
        }

        /// <summary>
        /// Builds the connect request and records its room name on the video or audio service
        /// before serializing it. Because of that record, ProcessMessage ignores agent call
        /// requests while a room is set. It returns an empty string and records nothing when there
        /// is no UserInfo.
        /// </summary>
        public static string GetConfRoomCreationMessage(bool isVideoCall = true)
        {
            string messageRequest = string.Empty;
            IConfigurationManager configManager = DependencyService.Resolve<IConfigurationManager>();
            // In audio-over-video mode, the current call type overrides the isVideoCall argument.
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
                isVideoCall = App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video;

            var clientVConfRoonName = configManager.AppConfig.ClientVConfRoonName;
            var _twilioChatSvc = App.Container.Resolve<ITwilioChatSvc>();
            var userInfo = App.Container.Resolve<IUserInfo>()?.UserInfo;

            if (userInfo != null)
            {
                var breadCrumbData = App.Container.Resolve<ITwilioChatSvc>().GetBreadCrumbData();
                var request = new MessageConferenceConnectRequest
                {
                    Message = "",
                    InitiatedBy = "mobile",
                    Country = breadCrumbData.Country,
                    Language = breadCrumbData.Language,
                    UserName = _twilioChatSvc.SessionResponse?.identity,
                    FirstName = breadCrumbData.FirstName,
                    LastName = breadCrumbData.LastName,

                    DeviceType =
                            Device.Idiom.ToString(),
                    ProductName = userInfo.product_name,
                    QueueName = "Support",
                    From = "Customer",
                    Type = isVideoCall ? "video" : "audio",
                    // An audio call of its own is an audio conference, which the delivery callback
                    // tells from a video room by its prefix.
                    RoomName = (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled || isVideoCall ? clientVConfRoonName : configManager.AppConfig.ClientAudioConfId)
                        + DependencyService.Resolve<ITwilioTextChat>().GetChannelSid()
                };

                // Audio-over-video calls and video calls store the name as the video RoomName.
                // Only a plain audio call sets the audio ConferenceId.
                if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
                {
                    DependencyService.Resolve<ITwilioVideoChat>().RoomName = request.RoomName;
                }
                else if (isVideoCall)
                {
                    DependencyService.Resolve<ITwilioVideoChat>().RoomName = request.RoomName;
                }
                else
                {
                    DependencyService.Resolve<ITwilioAudioCall>().ConferenceId = request.RoomName;
                }
                messageRequest = JsonConvert.SerializeObject(request);
            }

            return messageRequest;
        }

        /// <summary>
        /// The status text appears as a System bubble only at the Debug log level. Otherwise it is
        /// dropped.
        /// </summary>
        public void OnStatusUpdate(OperationStatus status, string msg)
        {
            if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
            {
                ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                {
                    Text = msg,
                    User = "System",
                    ChatPageViewModel = ChatPageViewModel,
                    OperationStatus = status
                });
            }
        }
        #endregion
        /// <summary>
        /// MessageSent and StatusUpdate are ignored. ChannelCreated and UserAdded are checked
        /// separately, so one call handles at most one of them.
        /// </summary>
        public void OnSuccess(OperationStatus status, string message = null)
        {
            if (OperationStatus.MessageSent == status || OperationStatus.StatusUpdate == status) return;

            if (OperationStatus.ChannelCreated == status)
            {
                if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                {
                    ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                    {
                        Text = message,
                        User = "System",
                        ChatPageViewModel = ChatPageViewModel,
                        OperationStatus = status
                    });
                }
                // Both tasks run on the thread pool without being awaited, so they may run in
                // parallel and finish after this method returns.
                Task.Run(PostChannelIdCreation);
                Task.Run(GetSessionTimeoutData);
            }
            // The whole greeting sequence runs only while App.FirstMessage is non-empty. Clearing
            // it afterwards means a second UserAdded only hides the loading dialog.
            if (OperationStatus.UserAdded == status)
            {
                App.Dialogs.HideLoading();
                if (!string.IsNullOrEmpty(App.FirstMessage))
                {
                    ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                    {
                        Text = DateTime.Now.ToString("hh:mm tt", CultureInfo.InvariantCulture),
                        User = "Time",
                        ChatPageViewModel = ChatPageViewModel,
                        OperationStatus = status
                    });

                    if (App.LogLevel == Microsoft.AppCenter.LogLevel.Debug)
                    {
                        Analytics.TrackEvent("ChannelCreationTime",
                            new Dictionary<string, string> { { "ResponseTime", (DateTime.Now - Start).ToString() } });
                    }
                    // The greeting goes through OnMessageRecived like any agent message. While
                    // IsFirstAgent is still false, a GreetintMessageFrom that differs from the
                    // fixed support-agent literal becomes FirstAgentName.
                    var greetingResponse = JsonConvert.DeserializeObject<MessageResponse>(
                  "{\"payload\":{\"type\":\"text_msg\",\"actions\":[[{\"actionType\":\"text\",\"actionToResponse\":" + JsonString(ChatPageViewModel?.GreetingMessage)
                  + ",\"actionLabel\":" + JsonString(ChatPageViewModel?.GreetingMessage) + "}]]},\"from\":" + JsonString(ChatPageViewModel?.GreetintMessageFrom) + ",\"botPrefix\":\"\",\"showProductName\":\"false\"," +
                  "\"customTextBox\":{\"showMessageboxName\":\"true\",\"showTextboxName\":\"false\",\"autoPopulate\":\"false\"}}");

                    OnMessageRecived(greetingResponse);
                    ChatPageViewModel?.Messages.Insert(0, new ChatMessage()
                    {
                        Text = App.FirstMessage,
                        User = App.User,
                        ChatPageViewModel = ChatPageViewModel,
                        ReceivedTime = DateTime.Now
                    });
                    // The user's first message is shown as a bubble before it is sent.
                    _dependencyService.Resolve<ITwilioTextChat>().SendMessage(App.FirstMessage,false,true);

                    App.FirstMessage = string.Empty;
                    // The handler is attached through the static DependencyService, and only here.
                    // So a UserAdded with an empty App.FirstMessage leaves it unattached.
                    DependencyService.Resolve<ITwilioTextChat>().MessageReceivedEvent += ChatPageViewModel.OnMessageReceived;
                }
            }
        }

        /// <summary>
        /// Runs on the pool thread started by OnSuccess and forwards to the view model.
        /// </summary>
        public void PostChannelIdCreation()
        {
            ChatPageViewModel.PostChannelIdCreation();
        }

        /// <summary>
        /// Returns a quoted, escaped JSON string literal for splicing into the hand-built JSON
        /// above. Null becomes "".
        /// </summary>
        private static string JsonString(string value)
        {
            return JsonConvert.ToString(value ?? string.Empty);
        }

        /// <summary>
        /// Only the first entry of data is read, so a non-null data needs at least one element. The
        /// three values are stored as user-level preferences.
        /// </summary>
        public async Task GetSessionTimeoutData()
        {
            ISessionTimeoutService sessionservice = new SessionTimeoutService();
            var response = await sessionservice.GetSessionTimeoutData();
            if (response != null && response.data != null)
            {
                // Store the default values.
                Preferences.Set("FirstTimeout", response.data[0].FirstTimeout, Constants.UserLevelSettings);
                Preferences.Set("FinalTimeout", response.data[0].SecondTimeout, Constants.UserLevelSettings);
                Preferences.Set("PeriodicMessageInterval", response.data[0].PeriodicMessageInterval, Constants.UserLevelSettings);

            }
        }

        /// <summary>
        /// Unlike the other builders, this request includes the BotToken. Its Type is audioDecline
        /// or videoDecline, which GetMessageRequest passes through unchanged. It returns an empty
        /// string without UserInfo.
        /// </summary>
        public static string GetMessageWhenAudioVideoDecline(bool isAudioDecline = true)
        {
            string messageRequest = string.Empty;
            var _twilioChatSvc = App.Container.Resolve<ITwilioChatSvc>();
            var userInfo = App.Container.Resolve<IUserInfo>()?.UserInfo;

            if (userInfo != null)
            {
                var breadCrumbData = App.Container.Resolve<ITwilioChatSvc>().GetBreadCrumbData();

                var request = new MessageConferenceConnectRequest
                {
                    Message = "",
                    InitiatedBy = "mobile",
                    Country = breadCrumbData.Country,
                    Language = breadCrumbData.Language,
                    UserName = _twilioChatSvc.SessionResponse?.identity,
                    FirstName = breadCrumbData.FirstName,
                    LastName = breadCrumbData.LastName,
                    BotToken = _twilioChatSvc.SessionResponse?.botToken,
                    DeviceType = Device.Idiom.ToString(),
                    ProductName = userInfo.product_name,
                    QueueName = "Support",
                    From = "Customer",
                    Type = isAudioDecline ? "audioDecline" : "videoDecline"
                };
                messageRequest = JsonConvert.SerializeObject(request);
            }
            return messageRequest;
        }

        /// <summary>
        /// Sends the customer_left type with an empty Message and no BotToken. It returns an empty
        /// string when UserInfo is null.
        /// </summary>
        public static string GetMessageWhenCustomerLeft()
        {
            string messageRequest = string.Empty;
            var _twilioChatSvc = App.Container.Resolve<ITwilioChatSvc>();
            var userInfo = App.Container.Resolve<IUserInfo>()?.UserInfo;

            if (userInfo != null)
            {
                var breadCrumbData = App.Container.Resolve<ITwilioChatSvc>().GetBreadCrumbData();

                var request = new MessageConferenceConnectRequest
                {
                    Message = "",
                    InitiatedBy = "mobile",
                    Country = breadCrumbData.Country,
                    Language = breadCrumbData.Language,
                    UserName = _twilioChatSvc.SessionResponse?.identity,
                    FirstName = breadCrumbData.FirstName,
                    LastName = breadCrumbData.LastName,

                    DeviceType =
                            Device.Idiom.ToString(),
                    ProductName = userInfo.product_name,
                    QueueName = "Support",
                    From = "Customer",
                    Type = "customer_left"
                };
                messageRequest = JsonConvert.SerializeObject(request);
            }
            return messageRequest;
        }
    }


}
namespace Obrefen.Support.ConnectApp.Message.Response
{
    /// <summary>
    /// One article entry of an article list response. IsClicked is client-side state, and the
    /// remaining fields are kept as strings.
    /// </summary>
    public class ArticleListAction
    {
        public string Anonymous { get; set; }
        public string actionCause { get; set; }
        public string contentIDKey { get; set; }
        public string contentIDValue { get; set; }
        public string documentPosition { get; set; }
        public string documentTitle { get; set; }
        public string documentUri { get; set; }
        public string documentUriHash { get; set; }
        public string documentUrl { get; set; }
        public string language { get; set; }
        public string originLevel1 { get; set; }
        public string originLevel2 { get; set; }
        public string searchQueryUid { get; set; }
        public string sourceName { get; set; }
        public string userAgent { get; set; }
        public string username { get; set; }
        public string documentShortTitle { get; set; }
        public bool IsClicked { get; set; }
        public string ActionLabel { get; set; }
        public string ActionToResponse { get; set; }
    }
    /// <summary>
    /// Two visit identifiers kept together as strings.
    /// </summary>
    public class CoveoResponse
    {
        public string visitId { get; set; }
        public string visitorId { get; set; }
    }

    /// <summary>
    /// A clickable button in a bubble, with IsClicked tracked on the client.
    /// </summary>
    public class Button
    {
        public bool IsClicked { get; set; }
        public ButtonAction Action { get; set; }
    }

    /// <summary>
    /// The label shown on a button and the text sent back when it is clicked.
    /// </summary>
    public class ButtonAction
    {
        public string ActionLabel { get; set; }
        public string ActionToResponse { get; set; }
    }

    /// <summary>
    /// Fields of a view request, all kept as strings.
    /// </summary>
    public class CoveoViewRequest
    {
        public string Anonymous { get; set; }
        public string contentIDKey { get; set; }
        public string contentIDValue { get; set; }
        public string contentType { get; set; }
        public string language { get; set; }
        public string location { get; set; }
        public string originLevel1 { get; set; }
        public string originLevel2 { get; set; }
        public string outcome { get; set; }
        public string referrer { get; set; }
        public string title { get; set; }
        public string userAgent { get; set; }
        public string username { get; set; }
    }
}
