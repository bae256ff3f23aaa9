/*
 * Android ITwilioVideoChat that decides when a video call may start and then runs an action
 * supplied by the caller. For a call the customer starts, StartConferenceIfPermissionGranted
 * stores the action, makes sure camera and microphone permission is granted, and sends a
 * room-creation request over text chat. When that message is delivered, MessageCallBackListener
 * calls OnRoomDetailsSentSuccess, which may set the mute flags and then runs the action through
 * StartConference. For a call the agent starts, the room name is stored and the action runs at
 * once.
 */
using System;
using Autofac;
using Android.Content;
using Android.Content.PM;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message;
using Obrefen.Support.ConnectApp.ViewModels;
using static Obrefen.Support.ConnectApp.ViewModels.ChatPageViewModel;
using Plugin.CurrentActivity;
using Android.Support.V4.Content;
using Android;
using Android.OS;
using Xamarin.Forms;

[assembly: Dependency(typeof(Obrefen.Support.ConnectApp.Droid.TwilioCommunication.VideoChat.TwilioVideoChatMgr))]
namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.VideoChat
{
    public class TwilioVideoChatMgr : ITwilioVideoChat
    {
        /// <summary>
        /// Captured when the manager is built; permission checks and requests use that activity.
        /// </summary>
        private MainActivity activity = MainActivity.Current;
        /// <summary>
        /// Only stores the values; nothing is connected here.
        /// </summary>
        public void Initialize(string sessiontoken, bool muteVideo, bool muteAudio, bool thumbnailClicked)
        {
            MuteVideo = muteVideo;
            MuteAudio = muteAudio;
            SessionToken = sessiontoken;
            ThumbnailClicked = thumbnailClicked;
        }

        /// <summary>
        /// The action waiting between the room request and its delivery; StartConference runs it.
        /// </summary>
        private Action Execute { get; set; }

        public bool MuteVideo { get; set; }

        public bool MuteAudio { get; set; }

        public bool ThumbnailClicked { get; set; }

        public string RoomName { get; set; }

        public string SessionToken { get; set; }

        /// <summary>
        /// Always false for this manager.
        /// </summary>
        public bool IsSessionInitialized => false;

        public bool IsVideoCallInprogress { get; set; }

        public bool IsAgentInitiatedCall { get; set; }

        public bool IsPermissionGranted { get; set; }

        public bool IsMessageReceived { get; set; }

        public void CloseSession()
        {
            IsVideoCallInprogress = false;
            // Ends the call through the video helper's disconnect handler, passing no room and no
            // error.
            TwilioVideoChatHelper.Instance?.OnDisconnected(null, null);
        }

        public void EnableAudio()
        {
        }

        public void DisableAudio()
        {
        }

        public void EnableLocalVideoFeed()
        {
        }

        public void DisableLocalVideoFeed()
        {
        }

        public void JoinVConfRoom()
        {
        }

        public void StartConferenceIfPermissionGranted(Action action, string AgentInitiatedRoomName)
        {
            // With a remote video track already present, the previously stored action runs and the
            // new action is neither stored nor run.
            if (TwilioVideoChatHelper.Instance?.RemoteVideoTrack != null)
            {
                Execute?.Invoke();
                return;
            }

            Execute = action;
            // An empty room name means the customer is starting the call, so a room request has to
            // be sent.
            if (string.IsNullOrEmpty(AgentInitiatedRoomName))
            {
                IsAgentInitiatedCall = false;
                App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
                bool permissionGranted = CheckCallPermissions();

                if (permissionGranted)
                {
                    SendVideoConfRequest();
                }
                else
                {
                    // Asks the user for permission and passes SendVideoConfRequest to run next.
                    activity.CheckVideoCallPermissions(SendVideoConfRequest);
                }
            }
            else
            {
                // The agent already supplied the room, so no request message is sent.
                RoomName = AgentInitiatedRoomName;
                IsAgentInitiatedCall = true;
                StartConference();
            }
        }

        /// <summary>
        /// Reads the camera and microphone rights from the device and stores the result in
        /// IsPermissionGranted, which the call screen reads instead of asking the device again.
        /// </summary>
        private bool CheckCallPermissions()
        {
            // Both camera and microphone must be granted; either one missing gives false.
            IsPermissionGranted =
                  ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) == Permission.Granted
                  &&
                  ContextCompat.CheckSelfPermission(activity, Manifest.Permission.RecordAudio) == Permission.Granted;
            return IsPermissionGranted;
        }

        private void SendVideoConfRequest()
        {
            // Goes through the public SendMessage, so the request is wrapped by GetMessageRequest,
            // and its delivery reaches MessageCallBackListener.
            var request = TwilioChatMessage.GetConfRoomCreationMessage(true);
            DependencyService.Resolve<ITwilioTextChat>().SendMessage(request);
        }

        public void OnRoomDetailsSentSuccess()
        {
            var viewmodel = App.Container.Resolve<ChatPageViewModel>();
            // With audio over video, the call starts with the microphone on, and the camera on only
            // for a video call.
            if (viewmodel.AudioOverVideoEnabled)
            {
                // A call type other than Video or Audio leaves the flags as Initialize set them,
                // as does audio over video being off.
                if (viewmodel.CurrentCallType == ChatPageViewModel.ConferenceChannel.Video)
                {
                    MuteAudio = false;
                    MuteVideo = false;
                }
                else if (viewmodel.CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio)
                {
                    MuteVideo = true;
                    MuteAudio = false;
                }
            }
            StartConference();
        }

        private void StartConference()
        {
            // Run for both kinds of call, so IsPermissionGranted is refreshed even when the agent
            // started the call.
            bool permissionGranted = CheckCallPermissions();

            if (!IsAgentInitiatedCall)
            {
                if (permissionGranted)
                {
                    Execute?.Invoke();
                }
                else
                {
                    // Without permission, the stored action is passed on to run after the
                    // permission request.
                    activity.CheckVideoCallPermissions(Execute);
                }
            }
            else
            {
                // An agent-started call runs the action without looking at the permission result.
                Execute?.Invoke();
            }
        }
    }
}
