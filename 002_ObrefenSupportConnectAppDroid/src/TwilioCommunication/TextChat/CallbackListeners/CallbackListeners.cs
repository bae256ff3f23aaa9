/*
 * Callback objects that TwilioTextChatMgr hands to the Twilio Chat SDK. Each one passes the SDK
 * result to the manager's TwilioMessage and, on success, starts the next setup step: a created
 * client leads to CreateChannel, and a created channel leads to event subscription and joining. A
 * sent message also tells the video or audio service when its body contains that service's
 * configured room identifier. Token updates and successful joins report nothing.
 */
using System;
using Autofac;
using Com.Twilio.Chat;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.TextChat.CallbackListeners
{
    public class ChatClientCallbackListener : CallbackListener<ChatClient>
    {
        private TwilioTextChatMgr twilioTextChatMgr;

        public ChatClientCallbackListener(TwilioTextChatMgr twilioTextChatMgr)
        {
            this.twilioTextChatMgr = twilioTextChatMgr;
        }
        public override void OnError(ErrorInfo errorInfo)
        {
            base.OnError(errorInfo);
            // errorInfo may be null; the ?. then gives null, and concatenation turns it into an
            // empty suffix.
            twilioTextChatMgr.TwilioMessage.OnError(OperationStatus.Failed, "Chat client creation failed." + errorInfo?.Message);
        }

        public override void OnSuccess(ChatClient result)
        {
            twilioTextChatMgr.TwilioMessage.OnSuccess(OperationStatus.StatusUpdate,
                "Chat client created. " + DateTime.Now.ToString());
            // The next step of setup: the manager asks the new client to create the channel.
            twilioTextChatMgr.CreateChannel(result);
        }
    }

    public class ChannelCallBackListener : CallbackListener<Channel>
    {
        TwilioTextChatMgr twilioTextChatMgr;

        public ChannelCallBackListener(TwilioTextChatMgr chatMgr)
        {
            twilioTextChatMgr = chatMgr;
        }

        public override void OnError(ErrorInfo errorInfo)
        {
            base.OnError(errorInfo);
            twilioTextChatMgr.TwilioMessage.OnError(OperationStatus.ChannelCreationFailed, errorInfo?.Message + " " + DateTime.Now.ToString());
        }

        public override void OnSuccess(Channel result)
        {
            // A channel with no Sid is treated as a failed creation, not as success.
            if (result != null && !string.IsNullOrEmpty(result.Sid))
            {
                // Subscribing comes first, so the channel handlers are attached before AddUser
                // calls Join.
                twilioTextChatMgr.SubscribeToChannelEvents(result);
                twilioTextChatMgr.AddUser(result);
                twilioTextChatMgr.TwilioMessage.OnSuccess(OperationStatus.ChannelCreated,
                    "Channel Sid: " + result.Sid.ToUpper() + " - " + DateTime.Now.ToString());
            }
            else
                twilioTextChatMgr.TwilioMessage.OnError(OperationStatus.ChannelCreationFailed,
                    "Channel creation failed - " + DateTime.Now.ToString());
        }
    }

    public class UserStatusListener : StatusListener
    {
        TwilioTextChatMgr twilioTextChatMgr;

        public UserStatusListener(TwilioTextChatMgr chatMgr)
        {
            twilioTextChatMgr = chatMgr;
        }

        public override void OnError(ErrorInfo errorInfo)
        {
            base.OnError(errorInfo);
            twilioTextChatMgr.TwilioMessage.OnError(OperationStatus.Failed,
                "Failed to add user: " + errorInfo?.Message + " " + DateTime.Now.ToString());
        }

        /// <summary>
        /// A successful join reports nothing here; the UserAdded status comes from the manager's
        /// member-added handler.
        /// </summary>
        public override void OnSuccess()
        {
        }
    }

    public class MessageCallBackListener : CallbackListener<Com.Twilio.Chat.Message>
    {
        TwilioTextChatMgr twilioTextChatMgr;
        string videoroom, audioroom;

        public MessageCallBackListener(TwilioTextChatMgr twilioTextChatMgr)
        {
            this.twilioTextChatMgr = twilioTextChatMgr;
            // The video room name and audio conference id are read once, when the listener is
            // built for a send.
            var configurationManager = DependencyService.Resolve<IConfigurationManager>();
            videoroom = configurationManager.AppConfig.ClientVConfRoonName;
            audioroom = configurationManager.AppConfig.ClientAudioConfId;
        }

        public override void OnError(ErrorInfo errorInfo)
        {
            base.OnError(errorInfo);
            twilioTextChatMgr.TwilioMessage.OnError(OperationStatus.MessageDeliveryFailed, "Message Couldn't be delivered. ErrorCode:" + errorInfo?.Code);
        }

        public override void OnSuccess(Com.Twilio.Chat.Message result)
        {
            // The video identifier is checked first, so a body containing both identifiers only
            // reaches the video service.
            if (result.MessageBody.Contains(videoroom))
            {
                DependencyService.Resolve<ITwilioVideoChat>().OnRoomDetailsSentSuccess();
            }
            else if (result.MessageBody.Contains(audioroom))
            {
                DependencyService.Resolve<ITwilioAudioCall>().OnRoomDetailsSentSuccess();
            }
            // MessageSent is reported for every delivered message, whether or not a room
            // identifier matched.
            twilioTextChatMgr.TwilioMessage.OnSuccess(OperationStatus.MessageSent, null);
        }
    }

    public class MessagesCallbackListener
    {
    }

    public class TokenUpdateListener : StatusListener
    {
        TwilioTextChatMgr twilioTextChatMgr;

        public TokenUpdateListener(TwilioTextChatMgr chatMgr)
        {
            twilioTextChatMgr = chatMgr;
        }

        /// <summary>
        /// Token update errors go only to the base class; nothing is reported to TwilioMessage.
        /// </summary>
        public override void OnError(ErrorInfo errorInfo)
        {
            base.OnError(errorInfo);
        }

        public override void OnSuccess()
        {
        }
    }
}
