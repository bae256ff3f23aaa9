using System;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message;
using Xamarin.Forms;

[assembly: Dependency(typeof(Obrefen.Support.ConnectApp.Droid.TwilioCommunication.VideoChat.TwilioAudioCallMgr))]
namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.VideoChat
{
    /// <summary>
    /// Drives starting an audio conference: checks the microphone right, sends the conference
    /// request over text chat, and runs the stored start action once the request is delivered.
    /// The call itself is placed and ended by TwilioAudioCallHelper.
    /// </summary>
    public class TwilioAudioCallMgr : ITwilioAudioCall
    {
        private MainActivity activity = MainActivity.Current;

        /// <summary>
        /// Action stored by StartAudioConference and run once the conference id is known.
        /// </summary>
        private Action Execute { get; set; }

        public string SessionToken { get; set; }

        /// <summary>
        /// Always false for this class.
        /// </summary>
        public bool IsSessionInitialized => false;

        public string ConferenceId { get; set; }

        public string AgentName { get; set; }

        public string AudioToken { get; set; }

        public bool MuteAudio { get; set; }

        public bool IsAudioCallInprogress { get; set; }

        public bool IsSessionCLosedAudio { get; set; }

        public void Initialize(string audioToken, bool muteAudio)
        {
            AudioToken = audioToken;
            MuteAudio = muteAudio;
        }

        public void StartAudioConference(Action action, string AgentInitiatedConfId)
        {
            Execute = action;
            // An empty id means the customer starts the call, so a conference request must be sent
            // first, once the microphone may be used; a given id means an agent already created it.
            if (string.IsNullOrEmpty(AgentInitiatedConfId))
            {
                activity.CheckAudioCallPermission(SendAudioConfRequest);
            }
            else
            {
                ConferenceId = AgentInitiatedConfId;
                Execute?.Invoke();
            }
        }

        private void SendAudioConfRequest()
        {
            var request = TwilioChatMessage.GetConfRoomCreationMessage(false);
            DependencyService.Resolve<ITwilioTextChat>().SendMessage(request);
        }

        /// <summary>
        /// Called when the outgoing conference request is delivered; this is what opens the call
        /// screen for customer-initiated calls.
        /// </summary>
        public void OnRoomDetailsSentSuccess()
        {
            Execute?.Invoke();
        }

        /// <summary>
        /// Ends the call in progress; the helper's disconnect callback then resets the call state
        /// and leaves the call screen.
        /// </summary>
        public void Disconnect()
        {
            TwilioAudioCallHelper.Instance?.activeCall?.Disconnect();
            ConferenceId = string.Empty;
        }

        public void CloseSession()
        {
            IsAudioCallInprogress = false;
            Disconnect();
        }
    }
}
