/*
 * Extends ITwilioChat with text-channel work: creating a client from an ITwilioChatSvc and an
 * ITwilioMessage, creating and subscribing to a channel, adding users, and sending messages. The
 * channel and client parameters are typed as object.
 */
using System;
using System.Threading.Tasks;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ITwilioTextChat : ITwilioChat
    {
        int UserCount { get; set; }
        string GetChannelSid();
        void SetBotPrefix(string prefix);
        event EventHandler MessageReceivedEvent;
        event EventHandler ConferenceUserUpdateEvent;
        void AddUser(object channel);
        void CreateChannel(Object chatClient);
        void SubscribeToChannelEvents(Object channel);
        Task SendMessage(string message, bool nlp = false, bool requireGreetingMsg = false);
        Task SendMessageWhenCustomerLeft(string message);
        Task CreateClient(ITwilioChatSvc twilioChatSvc, ITwilioMessage message);
    }
}
