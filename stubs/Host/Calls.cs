// Stand-ins of the phone's call devices and call screens (Android's TwilioVideoChatMgr with its video call renderer, an ITwilioAudioCall with its audio call renderer): no camera, microphone or media room here. Rights count as granted, the room request goes over the real chat manager as on the phone, and the call counts as connected once its page opens.
using System;
using Autofac;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message;
using Obrefen.Support.ConnectApp.ViewModels;
using Xamarin.Forms;

[assembly: Dependency(typeof(HostVideoChat))]
[assembly: Dependency(typeof(HostAudioCall))]

namespace Obrefen.Support.ConnectApp.Host
{
    public class HostVideoChat : ITwilioVideoChat
    {
        Action execute;

        public string SessionToken { get; set; }
        public bool IsSessionInitialized => false;
        public string RoomName { get; set; }
        public bool MuteVideo { get; set; }
        public bool MuteAudio { get; set; }
        public bool IsAgentInitiatedCall { get; set; }
        public bool ThumbnailClicked { get; set; }
        public bool IsVideoCallInprogress { get; set; }
        public bool IsPermissionGranted { get; set; }
        public bool IsMessageReceived { get; set; }

        public void Initialize(string sessiontoken, bool muteVideo, bool muteAudio, bool thumbnailClicked)
        {
            SessionToken = sessiontoken;
            MuteVideo = muteVideo;
            MuteAudio = muteAudio;
            ThumbnailClicked = thumbnailClicked;
        }

        public void JoinVConfRoom() => IsVideoCallInprogress = true;

        public void DisableAudio() => MuteAudio = true;

        public void EnableAudio() => MuteAudio = false;

        public void DisableLocalVideoFeed() => MuteVideo = true;

        public void EnableLocalVideoFeed() => MuteVideo = false;

        /// <summary>
        /// Camera and microphone rights count as granted. Without a room name the customer starts
        /// the call: the room request is sent and the call starts once it is delivered.
        /// </summary>
        public void StartConferenceIfPermissionGranted(Action action, string AgentInitiatedRoomName)
        {
            IsPermissionGranted = true;
            execute = action;
            if (string.IsNullOrEmpty(AgentInitiatedRoomName))
            {
                IsAgentInitiatedCall = false;
                App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
                DependencyService.Resolve<ITwilioTextChat>().SendMessage(TwilioChatMessage.GetConfRoomCreationMessage(true));
            }
            else
            {
                RoomName = AgentInitiatedRoomName;
                IsAgentInitiatedCall = true;
                Connect();
            }
        }

        public void OnRoomDetailsSentSuccess()
        {
            var viewmodel = App.Container.Resolve<ChatPageViewModel>();
            if (viewmodel.AudioOverVideoEnabled)
            {
                MuteVideo = viewmodel.CurrentCallType != ChatPageViewModel.ConferenceChannel.Video;
                MuteAudio = false;
            }
            Connect();
        }

        public void CloseSession()
        {
            IsVideoCallInprogress = false;
            RoomName = string.Empty;
        }

        void Connect()
        {
            IsVideoCallInprogress = true;
            execute?.Invoke();
        }

        /// <summary>
        /// The call screen's end button: the call ends and the user is back in the chat.
        /// </summary>
        public void HangUp()
        {
            var viewmodel = App.Container.Resolve<ChatPageViewModel>();
            if (viewmodel.AudioOverVideoEnabled)
            {
                viewmodel.IsAudioEnded = viewmodel.CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio;
                viewmodel.CurrentCallType = ChatPageViewModel.ConferenceChannel.None;
            }
            IsVideoCallInprogress = false;
            viewmodel.NavigateToChatFromVideoPage();
            LeftRoom(viewmodel);
        }

        /// <summary>
        /// The other side left the room: the call ends; the call screen, if open, closes.
        /// </summary>
        public void RoomEnded()
        {
            var viewmodel = App.Container.Resolve<ChatPageViewModel>();
            IsVideoCallInprogress = false;
            if (viewmodel.IsInChatPage)
            {
                viewmodel.HideAudioVideoIsInProgress();
            }
            else
            {
                viewmodel.NavigateToChatFromVideoPage();
            }
            LeftRoom(viewmodel);
        }

        /// <summary>
        /// Once out of the room, the next call starts muted, with no room and not as the agent's.
        /// </summary>
        void LeftRoom(ChatPageViewModel viewmodel)
        {
            MuteAudio = MuteVideo = true;
            RoomName = string.Empty;
            viewmodel.IsAgentInitiatedPopup = false;
        }
    }

    public class HostAudioCall : ITwilioAudioCall
    {
        Action execute;
        bool connected;

        public string SessionToken { get; set; }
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

        /// <summary>
        /// The microphone right counts as granted. Without a conference id the customer starts
        /// the call: the room request is sent and the call starts once it is delivered.
        /// </summary>
        public void StartAudioConference(Action action, string AgentInitiatedConfId)
        {
            execute = action;
            if (string.IsNullOrEmpty(AgentInitiatedConfId))
            {
                DependencyService.Resolve<ITwilioTextChat>().SendMessage(TwilioChatMessage.GetConfRoomCreationMessage(false));
            }
            else
            {
                ConferenceId = AgentInitiatedConfId;
                Connect();
            }
        }

        public void OnRoomDetailsSentSuccess() => Connect();

        /// <summary>
        /// A call that is up ends, as the phone's call does when it is disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (connected)
            {
                CallEnded();
            }
            ConferenceId = string.Empty;
        }

        public void CloseSession()
        {
            IsAudioCallInprogress = false;
            Disconnect();
        }

        void Connect()
        {
            connected = true;
            IsAudioCallInprogress = true;
            IsSessionCLosedAudio = false;
            execute?.Invoke();
        }

        /// <summary>
        /// The call ends, by the call screen's end button or by the other side; the call screen,
        /// if open, closes.
        /// </summary>
        public void CallEnded()
        {
            var viewmodel = App.Container.Resolve<ChatPageViewModel>();
            connected = false;
            IsAudioCallInprogress = false;
            MuteAudio = true;
            ConferenceId = string.Empty;
            viewmodel.IsRecordAudio = true;
            if (!IsSessionCLosedAudio)
            {
                IsSessionCLosedAudio = true;
                viewmodel.NavigateToChatFromAudioPage();
            }
            viewmodel.HideAudioVideoIsInProgress();
        }
    }
}
