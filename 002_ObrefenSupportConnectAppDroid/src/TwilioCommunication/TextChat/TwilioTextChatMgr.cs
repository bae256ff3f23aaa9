/*
 * Android implementation of ITwilioTextChat, registered with DependencyService, wrapping the
 * Twilio Chat SDK. Setup is a chain of callbacks: CreateClient fetches a session token and creates
 * a ChatClient, ChatClientCallbackListener calls CreateChannel, and ChannelCallBackListener calls
 * SubscribeToChannelEvents and AddUser. Channel member events refresh UserCount and raise
 * ConferenceUserUpdateEvent. Added messages go to TwilioMessage.ProcessMessage, which may raise
 * MessageReceivedEvent. IsSessionInitialized depends on ChannelSid and UserCount, both set along
 * this chain, and CloseSession detaches listeners and clears the state.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.TextChat;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.TextChat.CallbackListeners;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;

[assembly: Dependency(typeof(TwilioTextChatMgr))]

namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.TextChat
{
    public class TwilioTextChatMgr : ITwilioTextChat
    {
        private Com.Twilio.Chat.ChatClient chatClient;
        private Com.Twilio.Chat.Channel currentChannel;

        private string CurrentMessage { get; set; }
        public event EventHandler MessageReceivedEvent;
        public event EventHandler ConferenceUserUpdateEvent;
        public string SessionToken { get; set; }
        private string DeviceToken { get; set; }
        private ITwilioChatSvc TwilioChatSvc { get; set; }
        /// <summary>
        /// Set by CreateClient; CreateChannel, SendMessage and the member and message handlers call
        /// it without a null check, so CreateClient has to run first.
        /// </summary>
        public ITwilioMessage TwilioMessage { get; set; }

        /// <summary>
        /// True only once a channel Sid is stored and a member event has counted at least one
        /// member; for example, a subscribed channel before any member event still gives false.
        /// </summary>
        public bool IsSessionInitialized => !string.IsNullOrEmpty(ChannelSid) && UserCount > 0;

        private string BotPrefix { get; set; }

        private string ChannelSid { get; set; }

        public int UserCount { get; set; }

        /// <summary>
        /// The argument is cast to ChatClient; any other object, or null, sends the status update
        /// but creates no channel.
        /// </summary>
        public void CreateChannel(object chatClient)
        {
            TwilioMessage.OnStatusUpdate(OperationStatus.StatusUpdate,
                "Channel creation request sent - " + DateTime.Now.ToString());
            // Clearing the Sid makes IsSessionInitialized false until the new channel is
            // subscribed.
            ChannelSid = string.Empty;
            this.chatClient = chatClient as Com.Twilio.Chat.ChatClient;
            if (this.chatClient != null)
            {
                var friendlyName = Services.Helpers.HelperApi.ChannelId;

                this.chatClient.Channels.CreateChannel(friendlyName, Com.Twilio.Chat.Channel.ChannelType.Public,
                    new ChannelCallBackListener(this));
                // Token handlers are attached after the create request; only the about-to-expire
                // event does any work.
                this.chatClient.TokenAboutToExpire += ChatClient_TokenAboutToExpire;
                this.chatClient.TokenExpired += ChatClient_TokenExpired;
            }
        }

        private void ChatClient_TokenExpired(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// An async void event handler, so any failure is caught here and shown as the generic chat
        /// error rather than escaping to the SDK.
        /// </summary>
        public async void ChatClient_TokenAboutToExpire(object sender, EventArgs e)
        {
            Analytics.TrackEvent("ChatClient_TokenAboutToExpire");
            try
            {
                await UpdateToken();
            }
            catch
            {
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }
        }

        /// <summary>
        /// Only forgets the channel Sid; the client, channel and their listeners stay as they are.
        /// </summary>
        public void EndChatSession()
        {
            ChannelSid = null;

        }

        private async Task UpdateToken()
        {
            // If CreateClient never set TwilioChatSvc, the ?. gives a null task and the await
            // throws, which the caller turns into the generic error.
            var token = await TwilioChatSvc?.GetSessionToken(null, false);
            SessionToken = token;
            chatClient.UpdateToken(SessionToken, new TokenUpdateListener(this));
        }

        public async Task CreateClient(ITwilioChatSvc twilioChatSvc, ITwilioMessage message)
        {
            TwilioMessage = message;
            message.OnStatusUpdate(OperationStatus.StatusUpdate, "Get SessionToken request sent -" + DateTime.Now.ToString());
            try
            {
                // A null service throws at once, so the catch below reports the failure and shows
                // the generic error.
                TwilioChatSvc = twilioChatSvc ?? throw new NullReferenceException();
                SessionToken = await twilioChatSvc.GetSessionToken(null, true);
                // Without a token no client is created and the chain stops here.
                if (string.IsNullOrEmpty(SessionToken))
                {
                    TwilioMessage.OnError(OperationStatus.Failed,
                        "Failed to create the client. Ensure that you are connected to internet and token service is running");
                    return;
                }
                message.OnStatusUpdate(OperationStatus.StatusUpdate, "Token received- " + DateTime.Now.ToString());
                message.OnStatusUpdate(OperationStatus.StatusUpdate, "Create ChatClient request sent- " + DateTime.Now.ToString());
                // Create returns before the client exists; setup continues in
                // ChatClientCallbackListener.OnSuccess.
                Com.Twilio.Chat.ChatClient.Create(global::Android.App.Application.Context, SessionToken,
                    new Com.Twilio.Chat.ChatClient.ClientProperties.Builder().CreateProperties(), new ChatClientCallbackListener(this));
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
                TwilioMessage.OnError(OperationStatus.Failed,
                    e.Message);
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }
        }

        public void AddUser(object channel)
        {
            // The channel is kept for later sends and for member counting; a non-Channel argument
            // leaves it null, and nothing is joined.
            currentChannel = channel as Com.Twilio.Chat.Channel;
            if (currentChannel != null)
                currentChannel.Join(new UserStatusListener(this));
        }

        /// <summary>
        /// Wraps the text through TwilioMessage with the current bot prefix; an empty request sends
        /// nothing, but CurrentMessage is still updated. It has no awaits, so it completes
        /// synchronously.
        /// </summary>
        public async Task SendMessage(string message, bool nlp = false, bool requireGreetingMsg = false)
        {
            var request = TwilioMessage.GetMessageRequest(message, BotPrefix, nlp, requireGreetingMsg);
            if (!string.IsNullOrEmpty(request))
            {
                // Overload resolution picks the private single-string method here, because it
                // needs no default parameters, so this sends the built request and does not call
                // back into this method.
                SendMessage(request);
            }

            CurrentMessage = message;

        }

        public async Task SendMessageWhenCustomerLeft(string message)
        {
            // Sends the text as given, without GetMessageRequest or the bot prefix.
            SendMessage(message);
        }

        private void SendMessage(string jsonrequest)
        {
            // With no joined channel, nothing is sent and no callback runs.
            currentChannel?.Messages.SendMessage(Com.Twilio.Chat.Message.InvokeOptions().WithBody(jsonrequest),
                    new MessageCallBackListener(this));
        }

        public void SubscribeToChannelEvents(object channel)
        {
            // Non-Channel arguments are ignored; the Sid is stored here and also published to
            // Constants.ChannelId.
            if (!(channel is Com.Twilio.Chat.Channel twilioChannel)) return;
            ChannelSid = twilioChannel.Sid;
            Constants.ChannelId = twilioChannel.Sid;

            twilioChannel.MemberAdded += Channel_MemberAdded;
            twilioChannel.MemberDeleted += Channel_MemberDeleted;
            twilioChannel.MemberUpdated += Channel_MemberUpdated;
            twilioChannel.MessageAdded += Channel_MessageAdded;
            twilioChannel.MessageDeleted += Channel_MessageDeleted;
            twilioChannel.MessageUpdated += Channel_MessageUpdated;
            twilioChannel.SynchronizationChanged += Channel_SynchronizationChanged;
        }

        private void Channel_SynchronizationChanged(object sender, Com.Twilio.Chat.SynchronizationChangedEventArgs e)
        {
            // Once the channel is fully synchronized, every handler is removed and subscribed
            // again, so they end up attached once and the stored Sid is refreshed.
            if (e.Channel.SynchronizationStatus.Equals(Com.Twilio.Chat.Channel.ChannelSynchronizationStatus.All))
            {
                e.Channel.MemberAdded -= Channel_MemberAdded;
                e.Channel.MemberDeleted -= Channel_MemberDeleted;
                e.Channel.MemberUpdated -= Channel_MemberUpdated;
                e.Channel.MessageAdded -= Channel_MessageAdded;
                e.Channel.MessageDeleted -= Channel_MessageDeleted;
                e.Channel.MessageUpdated -= Channel_MessageUpdated;
                e.Channel.SynchronizationChanged -= Channel_SynchronizationChanged;

                SubscribeToChannelEvents(e.Channel);
            }
        }

        private void Channel_MemberUpdated(object sender, Com.Twilio.Chat.MemberUpdatedEventArgs e)
        {
            RaiseConferenceUserUpdateEvent();
        }

        private void Channel_MemberDeleted(object sender, Com.Twilio.Chat.MemberDeletedEventArgs e)
        {
            RaiseConferenceUserUpdateEvent();
        }

        private void Channel_MemberAdded(object sender, Com.Twilio.Chat.MemberAddedEventArgs e)
        {
            RaiseConferenceUserUpdateEvent();
            // The count is refreshed for every added member, but status and UserAdded are reported
            // only when the member has an identity.
            if (!string.IsNullOrEmpty(e?.Member?.Identity))
            {
                TwilioMessage.OnStatusUpdate(OperationStatus.StatusUpdate,
                    $"User got added to the channel. {e?.Member?.Identity} {DateTime.Now.ToString()}");
                TwilioMessage.OnSuccess(OperationStatus.UserAdded, "User added to the channel. " + DateTime.Now.ToString());
            }
        }

        private void Channel_MessageUpdated(object sender, Com.Twilio.Chat.MessageUpdatedEventArgs e)
        {

        }

        private void Channel_MessageDeleted(object sender, Com.Twilio.Chat.MessageDeletedEventArgs e)
        {

        }

        private void Channel_MessageAdded(object sender, Com.Twilio.Chat.MessageAddedEventArgs e)
        {
            // A null event or message passes a null body on to ProcessMessage.
            TwilioMessage.ProcessMessage(e?.Message?.MessageBody, this, RaiseMessageReceivedEvent);
        }

        private void RaiseMessageReceivedEvent(MessageReceivedEventArgs args)
        {
            MessageReceivedEvent?.Invoke(this, args);
        }

        private void RaiseConferenceUserUpdateEvent()
        {
            // Counts members of the channel stored by AddUser, not of the channel that raised the
            // event.
            UserCount = currentChannel.Members.MembersList.Count;
            ConferenceUserEventArgs args = new ConferenceUserEventArgs();
            args.UserCount = UserCount;
            ConferenceUserUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Resets UserCount first so IsSessionInitialized turns false at once; any exception during
        /// teardown is swallowed.
        /// </summary>
        public void CloseSession()
        {
            try
            {
                UserCount = 0;
                chatClient?.RemoveListener();
                currentChannel?.RemoveAllListeners();
                App.Container.Resolve<ChatPageViewModel>().ClearSessionData();
                ChannelSid = string.Empty;
                chatClient = null;
                currentChannel = null;
                BotPrefix = string.Empty;

            }
            catch (System.Exception)
            {
            }
        }

        public string GetChannelSid()
        {
            return ChannelSid;
        }

        /// <summary>
        /// The prefix is used by SendMessage when building requests and is cleared by CloseSession.
        /// </summary>
        public void SetBotPrefix(string prefix)
        {
            BotPrefix = prefix;
        }
    }
}
