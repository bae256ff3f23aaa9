/*
 * Extends ITwilioChat with video-conference control. It covers initializing with a session token
 * and mute and thumbnail flags, joining a room, toggling local audio and video, and tracking call,
 * permission and message flags. StartConferenceIfPermissionGranted takes an action and the room
 * name for agent-initiated calls.
 */
using System;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ITwilioVideoChat : ITwilioChat
    {
        string RoomName { get; set; }
        void Initialize(string sessiontoken, bool muteVideo, bool muteAudio, bool thumbnailClicked);
        bool MuteVideo { set; get; }
        bool MuteAudio { set; get; }
        bool IsAgentInitiatedCall { get; set; }
        bool ThumbnailClicked { get; set; }
        void JoinVConfRoom();
        void DisableAudio();
        void EnableAudio();
        void DisableLocalVideoFeed();
        void EnableLocalVideoFeed();
        void StartConferenceIfPermissionGranted(Action action, string AgentInitiatedRoomName);
        void OnRoomDetailsSentSuccess();
        bool IsVideoCallInprogress { get; set; }
        bool IsPermissionGranted { get; set; }
        bool IsMessageReceived { get; set; }
    }
}
