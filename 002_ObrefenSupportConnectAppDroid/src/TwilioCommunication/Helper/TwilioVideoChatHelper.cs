using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using TwilioVideo;
using Obrefen.Support.ConnectApp.Droid.AudioSet;

namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper
{
    /// <summary>
    /// Single shared helper that joins the Twilio Video room of a call, owns the local camera and
    /// microphone tracks, and tells the bound call screen about tracks, the agent and the end of
    /// the room.
    /// </summary>
    public class TwilioVideoChatHelper : Java.Lang.Object, Room.IListener, RemoteParticipant.IListener
    {
        public static class Cameras
        {
            public static int Count()
            {
                return global::Android.Hardware.Camera.NumberOfCameras;
            }
        }

        public enum StopReason
        {
            RoomDisconnected,
            Error
        }

        /// <summary>
        /// What the call screen is told; the video views it fills are its own.
        /// </summary>
        public interface IListener
        {
            void SetLocalVideoTrack(LocalVideoTrack track);
            void SetRemoteVideoTrack(VideoTrack track);
            void RemoveLocalVideoTrack(LocalVideoTrack track);
            void RemoveRemoteVideoTrack(VideoTrack track);
            void OnRoomConnected(string roomId);
            void OnRoomDisconnected(StopReason reason);
            void OnParticipantConnected(string participantId);
            void OnParticipantDisconnected(string participantId);
            void SetCallTime(int seconds);
            void OnVideoTrackEnabled();
            void OnVideoTrackDisabled();
        }

        public static TwilioVideoChatHelper Instance { get; private set; }

        public LocalVideoTrack CurrentVideoTrack { get; private set; }

        public LocalAudioTrack CurrentAudioTrack { get; private set; }

        public VideoTrack RemoteVideoTrack { get; private set; }

        /// <summary>
        /// True while the agent's video track is there and turned on.
        /// </summary>
        public bool RemoteVideoEnable { get; set; }

        public AudioSetFocus audioSetFocus { get; private set; }

        private CameraCapturer cameraCapturer;

        private Room room;

        private RemoteParticipant participant;

        private string accessToken;

        /// <summary>
        /// Tracks asked for by a join that are published once the room is connected.
        /// </summary>
        private bool publishAudio, publishVideo;

        private IListener _listener;

        /// <summary>
        /// The first call creates the instance and later calls return it unchanged.
        /// </summary>
        public static TwilioVideoChatHelper GetOrCreate(Context context)
        {
            if (Instance == null)
                Instance = new TwilioVideoChatHelper(context);

            return Instance;
        }

        public TwilioVideoChatHelper(Context context)
        {
            audioSetFocus = AudioSetFocus.GetOrCreate(context.ApplicationContext);
        }

        public TwilioVideoChatHelper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Only one listener is held; binding a second replaces the first. A screen that binds
        /// while a call is on is told at once of the tracks and the agent already there.
        /// </summary>
        public void Bind(IListener listener)
        {
            _listener = listener;
            if (room?.LocalParticipant != null)
            {
                _listener.OnRoomConnected(room.Sid);
            }
            if (participant != null)
            {
                _listener.OnParticipantConnected(participant.Identity);
            }
            if (CurrentVideoTrack != null)
            {
                _listener.SetLocalVideoTrack(CurrentVideoTrack);
            }
            if (RemoteVideoTrack != null)
            {
                _listener.SetRemoteVideoTrack(RemoteVideoTrack);
            }
        }

        public void Unbind(IListener listener)
        {
            if (_listener == listener)
            {
                _listener = null;
            }
        }

        /// <summary>
        /// The token the next join connects with.
        /// </summary>
        public void UpdateToken(string token)
        {
            accessToken = token;
        }

        /// <summary>
        /// Creates whichever of the camera and microphone tracks is missing, both turned on. A
        /// track the device refuses, for want of the right, stays null.
        /// </summary>
        public void CreateLocalMedia(Context context)
        {
            if (CurrentVideoTrack == null)
            {
                cameraCapturer = new CameraCapturer(context, CameraCapturer.CameraSource.FrontCamera);
                CurrentVideoTrack = LocalVideoTrack.Create(context, true, cameraCapturer);
            }
            if (CurrentAudioTrack == null)
            {
                CurrentAudioTrack = LocalAudioTrack.Create(context, true);
            }
        }

        /// <summary>
        /// The customer started the call: the room is joined with the camera and the microphone,
        /// which are published once however often the screen calls this.
        /// </summary>
        public void JoinRoomCustomerInitiated(Activity activity, string roomName)
        {
            if (room == null)
            {
                publishAudio = true;
                publishVideo = true;
            }
            JoinRoom(activity, roomName);
        }

        /// <summary>
        /// The agent started the call: the room is joined without local media, which the user
        /// adds later with JoinRoomWithAudio and JoinRoomWithVideo.
        /// </summary>
        public void JoinRoomAgentInitiated(Activity activity, string roomName)
        {
            JoinRoom(activity, roomName);
        }

        public void JoinRoomWithAudio()
        {
            publishAudio = true;
            PublishTracks();
        }

        public void JoinRoomWithVideo()
        {
            publishVideo = true;
            PublishTracks();
        }

        /// <summary>
        /// A room already joined or being joined is kept, so the screen may call this again.
        /// </summary>
        private void JoinRoom(Context context, string roomName)
        {
            if (room == null)
            {
                var options = new ConnectOptions.Builder(accessToken).RoomName(roomName).Build();
                room = Video.Connect(context, options, this);
            }
            PublishTracks();
        }

        /// <summary>
        /// Publishes the tracks asked for once the room is connected; before that, OnConnected
        /// does it.
        /// </summary>
        private void PublishTracks()
        {
            var localParticipant = room?.LocalParticipant;
            if (localParticipant == null)
            {
                return;
            }
            if (publishAudio && CurrentAudioTrack != null)
            {
                localParticipant.PublishTrack(CurrentAudioTrack);
                publishAudio = false;
            }
            if (publishVideo && CurrentVideoTrack != null)
            {
                localParticipant.PublishTrack(CurrentVideoTrack);
                publishVideo = false;
            }
        }

        public void Mute(bool muted)
        {
            CurrentAudioTrack?.Enable(!muted);
        }

        public void VideoMute()
        {
            CurrentVideoTrack?.Enable(false);
        }

        public void VideoUnMute()
        {
            CurrentVideoTrack?.Enable(true);
        }

        public void FlipCamera()
        {
            cameraCapturer?.SwitchCamera();
        }

        /// <summary>
        /// Leaves the room and releases the camera, the microphone and the audio focus.
        /// </summary>
        public void FinishCall()
        {
            room?.Disconnect();
            room = null;
            participant = null;
            if (RemoteVideoTrack != null)
            {
                _listener?.RemoveRemoteVideoTrack(RemoteVideoTrack);
                RemoteVideoTrack = null;
            }
            RemoteVideoEnable = false;
            publishAudio = false;
            publishVideo = false;

            if (CurrentVideoTrack != null)
            {
                _listener?.RemoveLocalVideoTrack(CurrentVideoTrack);
                CurrentVideoTrack.Release();
                CurrentVideoTrack = null;
            }
            cameraCapturer = null;
            CurrentAudioTrack?.Release();
            CurrentAudioTrack = null;
            audioSetFocus.SetAudioFocus(false);
        }

        private void SetRemoteVideoEnable(bool enable)
        {
            RemoteVideoEnable = enable;
            if (enable)
            {
                _listener?.OnVideoTrackEnabled();
            }
            else
            {
                _listener?.OnVideoTrackDisabled();
            }
        }

        #region Room.IListener

        public void OnConnected(Room connectedRoom)
        {
            if (connectedRoom != room)
            {
                // The call was ended while the room was being joined.
                connectedRoom.Disconnect();
                return;
            }
            audioSetFocus.SetAudioFocus(true);
            PublishTracks();
            _listener?.OnRoomConnected(connectedRoom.Sid);
            foreach (var remoteParticipant in connectedRoom.RemoteParticipants)
            {
                OnParticipantConnected(connectedRoom, remoteParticipant);
            }
        }

        public void OnConnectFailure(Room failedRoom, TwilioException e)
        {
            OnDisconnected(failedRoom, e);
        }

        /// <summary>
        /// Also called with nulls when the chat session closes the call: either way the call ends
        /// and the screen is told. The late callback of a room this helper has already left is
        /// ignored.
        /// </summary>
        public void OnDisconnected(Room disconnectedRoom, TwilioException e)
        {
            if (disconnectedRoom != null && disconnectedRoom != room)
            {
                return;
            }
            FinishCall();
            _listener?.OnRoomDisconnected(e == null ? StopReason.RoomDisconnected : StopReason.Error);
        }

        public void OnParticipantConnected(Room connectedRoom, RemoteParticipant remoteParticipant)
        {
            participant = remoteParticipant;
            remoteParticipant.SetListener(this);
            _listener?.OnParticipantConnected(remoteParticipant.Identity);
            foreach (var publication in remoteParticipant.RemoteVideoTracks)
            {
                if (publication.IsTrackSubscribed && publication.RemoteVideoTrack != null)
                {
                    OnVideoTrackSubscribed(remoteParticipant, publication, publication.RemoteVideoTrack);
                }
            }
        }

        /// <summary>
        /// When the agent leaves, the call is over: the room is left and the media released, while
        /// the screen stays open until the user leaves it.
        /// </summary>
        public void OnParticipantDisconnected(Room connectedRoom, RemoteParticipant remoteParticipant)
        {
            participant = null;
            _listener?.OnParticipantDisconnected(remoteParticipant.Identity);
            FinishCall();
        }

        public void OnReconnecting(Room connectedRoom, TwilioException e)
        {
        }

        public void OnReconnected(Room connectedRoom)
        {
        }

        public void OnRecordingStarted(Room connectedRoom)
        {
        }

        public void OnRecordingStopped(Room connectedRoom)
        {
        }

        #endregion

        #region RemoteParticipant.IListener

        public void OnVideoTrackSubscribed(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication, RemoteVideoTrack track)
        {
            RemoteVideoTrack = track;
            _listener?.SetRemoteVideoTrack(track);
            SetRemoteVideoEnable(publication.IsTrackEnabled);
        }

        public void OnVideoTrackUnsubscribed(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication, RemoteVideoTrack track)
        {
            _listener?.RemoveRemoteVideoTrack(track);
            RemoteVideoTrack = null;
            SetRemoteVideoEnable(false);
        }

        public void OnVideoTrackEnabled(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication)
        {
            SetRemoteVideoEnable(true);
        }

        public void OnVideoTrackDisabled(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication)
        {
            SetRemoteVideoEnable(false);
        }

        public void OnVideoTrackPublished(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication)
        {
        }

        public void OnVideoTrackUnpublished(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication)
        {
        }

        public void OnVideoTrackSubscriptionFailed(RemoteParticipant remoteParticipant, RemoteVideoTrackPublication publication, TwilioException e)
        {
        }

        // The agent's sound plays by itself once subscribed; nothing here needs its tracks.
        public void OnAudioTrackPublished(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication)
        {
        }

        public void OnAudioTrackUnpublished(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication)
        {
        }

        public void OnAudioTrackSubscribed(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication, RemoteAudioTrack track)
        {
        }

        public void OnAudioTrackSubscriptionFailed(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication, TwilioException e)
        {
        }

        public void OnAudioTrackUnsubscribed(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication, RemoteAudioTrack track)
        {
        }

        public void OnAudioTrackEnabled(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication)
        {
        }

        public void OnAudioTrackDisabled(RemoteParticipant remoteParticipant, RemoteAudioTrackPublication publication)
        {
        }

        public void OnDataTrackPublished(RemoteParticipant remoteParticipant, RemoteDataTrackPublication publication)
        {
        }

        public void OnDataTrackUnpublished(RemoteParticipant remoteParticipant, RemoteDataTrackPublication publication)
        {
        }

        public void OnDataTrackSubscribed(RemoteParticipant remoteParticipant, RemoteDataTrackPublication publication, RemoteDataTrack track)
        {
        }

        public void OnDataTrackSubscriptionFailed(RemoteParticipant remoteParticipant, RemoteDataTrackPublication publication, TwilioException e)
        {
        }

        public void OnDataTrackUnsubscribed(RemoteParticipant remoteParticipant, RemoteDataTrackPublication publication, RemoteDataTrack track)
        {
        }

        #endregion
    }
}
