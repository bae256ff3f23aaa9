/*
 * Extends the Twilio chat session contract with audio conference state: conference id, agent name,
 * audio token and mute flag. It adds initialize, start, disconnect and a room-details callback,
 * plus in-progress and closed-session flags.
 */
using System;
using Obrefen.Support.ConnectApp.Helpers;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ITwilioAudioCall: ITwilioChat
    {
        string ConferenceId { get; set; }
        string AgentName { get; set; }
        string AudioToken { get; set; }
        void Initialize(string audioToken, bool muteAudio);
        void Disconnect();
        bool MuteAudio { get; set; }
        void StartAudioConference(Action action, string AgentInitiatedConfId);
        void OnRoomDetailsSentSuccess();
        bool IsAudioCallInprogress { get; set; }
        bool IsSessionCLosedAudio { get; set; }
    }
}
