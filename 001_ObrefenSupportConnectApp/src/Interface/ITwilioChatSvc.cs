/*
 * Declares two chat contracts. The first supplies session tokens, breadcrumb data and the session
 * response for a base URL. The second receives message, success, error and status callbacks,
 * builds message requests, and processes incoming messages. ProcessMessage is given an
 * ITwilioTextChat and a callback that raises the received-message event.
 */
using System;
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ITwilioChatSvc
    {
        Task<string> GetSessionToken(string baseurl, bool cached = true);
        Task<string> UpdatePostChannelIdCreation(string baseurl);
        BreadCrumbData GetBreadCrumbData();
        string AzureBotSessionKey { get; set; }
        SessionResponse SessionResponse{get; set;}
    }

    public interface ITwilioMessage
    {
        void OnMessageRecived(MessageResponse messageResponse);
        void OnSuccess(OperationStatus status, string message = null);
        void OnError(OperationStatus status, string error);
        void OnStatusUpdate(OperationStatus opstatus, string msg);  
        void PostChannelIdCreation();
        string GetMessageRequest(string message, string botprefix, bool nlp, bool requireGreetingMsg = false);
        void ProcessMessage(string message, ITwilioTextChat twilioTextChat, Action<MessageReceivedEventArgs> raiseEvent);
        Task GetSessionTimeoutData();
    }

}
