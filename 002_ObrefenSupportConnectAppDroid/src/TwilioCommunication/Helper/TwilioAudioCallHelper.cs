/*
 * Holds one Twilio Voice call for the process and reacts to its lifecycle. MakeCall builds connect
 * options, adding ICE servers when the chat session response carries TURN entries, and passes this
 * object to Voice.Connect as the call listener. The SDK then calls OnConnected, OnRinging,
 * OnReconnecting, OnReconnected, OnConnectFailure or OnDisconnected, which update activeCall,
 * audio focus and the flags on the shared ITwilioAudioCall service. OnDisconnected also resets the
 * chat page view model and, once per session, navigates back to chat. One bound IListener is told
 * when audio connects.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Autofac;
using Java.Lang;
using Plugin.CurrentActivity;
using TwilioVoice;
using Obrefen.Support.ConnectApp.Droid.AudioSet;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.VideoChat;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;
using Obrefen.Support.ConnectApp.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper
{
    public class TwilioAudioCallHelper : Java.Lang.Object, Call.IListener
    {
        /// <summary>
        /// Resolved once per instance; the same service object carries the in-progress, mute,
        /// conference id and session-closed flags that the callbacks read and write.
        /// </summary>
        private ITwilioAudioCall AudioCallManager = DependencyService.Resolve<ITwilioAudioCall>();
        /// <summary>
        /// While this is non-null, MakeCall does nothing, so it must be cleared on failure and on
        /// disconnect before another call can start.
        /// </summary>
        public Call activeCall { get; set; }
        private Context context;
        /// <summary>
        /// Captured when the instance is built, so later calls to Voice.Connect use whatever
        /// MainActivity.Current was at that moment.
        /// </summary>
        private MainActivity activity = MainActivity.Current;

        public bool IsAudioConnected { get; set; }

        public AudioSetFocus audioSetFocus { get; private set; }

        private IListener _listener;

        public static TwilioAudioCallHelper Instance { get; private set; }

        /// <summary>
        /// The context argument is not used; the first call creates the shared instance and every
        /// later call returns that same one.
        /// </summary>
        public static TwilioAudioCallHelper GetOrCreate(Context context)
        {
            if (Instance == null)
                Instance = new TwilioAudioCallHelper();

            return Instance;
        }

        public TwilioAudioCallHelper()
        {
            audioSetFocus = AudioSetFocus.GetOrCreate(global::Android.App.Application.Context);
        }

        /// <summary>
        /// JNI constructor for wrapping an existing Java peer; it does not set audioSetFocus.
        /// </summary>
        public TwilioAudioCallHelper(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Bind(IListener listener)
        {
            _listener = listener;
        }

        public void Unbind(IListener listener)
        {
            // Clears the bound listener whatever listener is passed in.
            _listener = null;
        }

        public void MakeCall(string accessToken, IDictionary<string, string> parameters)
        {
            // A null token or a call already held makes the request a no-op.
            if (accessToken == null || activeCall != null)
            {
                return;
            }
            // When the session response has TURN entries, each becomes an IceServer; a null or
            // empty username or credential is passed as "".
            if (App.Container.Resolve<ITwilioChatSvc>().SessionResponse.turnToken != null)
            {
                var iceServers = new HashSet<IceServer>();
                foreach (var turnToken in App.Container.Resolve<ITwilioChatSvc>().SessionResponse.turnToken)
                {
                    iceServers.Add(new IceServer(turnToken.url, string.IsNullOrEmpty(turnToken.username) ? "" : turnToken.username, string.IsNullOrEmpty(turnToken.credential) ? "" : turnToken.credential));
                }
                IceOptions options = new IceOptions.Builder().IceServers(iceServers).Build();

                ConnectOptions connectOptions = new ConnectOptions.Builder(accessToken).Params(parameters).IceOptions(options).Build();
                // Connect returns the Call at once; how the connection turns out arrives later
                // through the listener methods below.
                activeCall = Voice.Connect(activity, connectOptions, this);
            }
            else
            {
                ConnectOptions connectOptions = new ConnectOptions.Builder(accessToken).Params(parameters).Build();
                activeCall = Voice.Connect(activity, connectOptions, this);
            }
        }

        public void OnConnected(Call call)
        {
            audioSetFocus?.SetAudioFocus(true);
            Console.Write("Connected");
            // Applies the shared mute setting to the call that MakeCall stored, and only then
            // replaces it with the call passed to this callback.
            activeCall?.Mute(AudioCallManager.MuteAudio);
            activeCall = call;
            AudioCallManager.IsAudioCallInprogress = true;
            IsAudioConnected = true;
            _listener?.OnAudioConnected();
        }

        public void OnConnectFailure(Call call, CallException error)
        {
            // A failed connect releases audio focus and clears activeCall so MakeCall can be tried
            // again; the bound listener is not told.
            audioSetFocus.SetAudioFocus(false);
            Console.Write("Connect failure");
            activeCall = null;
            string message = string.Format("Call Error: {0}, {1}", error.ErrorCode, error.Message);
            Console.Write(message);
        }

        public void OnDisconnected(Call call, CallException error)
        {
            Console.Write("Disconnected");
            // Navigates back to chat first; CloseScreen does nothing if this session's audio
            // screen was already closed.
            CloseScreen();
            activeCall?.Disconnect();
            activeCall = null;
            if (error != null)
            {
                string message = string.Format("Call Error: {0}, {1}", error.ErrorCode, error.Message);
                Console.Write(message);
            }
            // Resets the shared call state for the next call: not in progress, audio muted, no
            // conference id.
            AudioCallManager.IsAudioCallInprogress = false;
            AudioCallManager.MuteAudio = true;
            AudioCallManager.ConferenceId = string.Empty;
            activeCall = null;
            IsAudioConnected = false;
            // The chat page hides its call-in-progress indicator and turns audio recording back
            // on.
            App.Container.Resolve<ChatPageViewModel>().HideAudioVideoIsInProgress();
            App.Container.Resolve<ChatPageViewModel>().IsRecordAudio = true;
        }

        public void OnReconnected(Call call)
        {
            audioSetFocus.SetAudioFocus(true);
            Console.Write("Reconnected");
            AudioCallManager.IsAudioCallInprogress = true;
        }

        public void OnReconnecting(Call call, CallException callException)
        {
            // Audio focus and the in-progress flag stay on while the SDK tries to restore the
            // call.
            audioSetFocus.SetAudioFocus(true);
            Console.Write("Reconnecting");
            AudioCallManager.IsAudioCallInprogress = true;
        }

        public void OnRinging(Call call)
        {
            Console.Write("Ringing");
            IsAudioConnected = false;
        }

        protected void CloseScreen()
        {
            // The session-closed flag makes navigation happen once; later disconnects return here
            // until other code clears the flag.
            if (AudioCallManager.IsSessionCLosedAudio)
            {
                return;
            }
            AudioCallManager.IsSessionCLosedAudio = true;
            App.Container.Resolve<ChatPageViewModel>().NavigateToChatFromAudioPage();
        }

        #region IDisposable Support

        public new void Dispose() { }

        #endregion

        /// <summary>
        /// Implemented by whatever Bind received; it is told only when a call reaches the connected
        /// state.
        /// </summary>
        public interface IListener
        {
            void OnAudioConnected();
        }
    }
}
