/*
 * Renders the audio-call page on Android: it inflates a call layout, wires its end, mute and
 * message buttons, and places a call through the shared TwilioAudioCallHelper. OnElementChanged
 * inflates and adds the view once, then LoadAudioUI finds the controls, calls ConnectToAudio and
 * binds this renderer as the helper's listener, so that OnAudioConnected hides the spinner. Call
 * state is shared with the rest of the app through the ITwilioAudioCall service (mute flag,
 * conference id, in-progress flag, session-closed flag) and the helper's activeCall. The texture
 * view's surface lifetime decides when the chat MessageReceivedEvent handler, which swaps the
 * message icon, is attached and detached.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Xamarin.Forms;
using Android.Views;
using Java.Lang;
using Android.Graphics;
using Android.Widget;
using TwilioVoice;
using Android.Support.V7.Widget;
using Android.Media;
using System.Collections.Generic;
using Android.Support.V4.Content;
using Rg.Plugins.Popup.Contracts;
using Plugin.CurrentActivity;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper;
using Obrefen.Support.ConnectApp.Droid.AudioSet;
using Autofac;

[assembly: ExportRenderer(typeof(Obrefen.Support.ConnectApp.Views.AudioCallPage), typeof(AudioCallPageRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class AudioCallPageRenderer : PageRenderer, TextureView.ISurfaceTextureListener,
        TwilioAudioCallHelper.IListener
    {
        /// <summary>
        /// Captured when the renderer is built; SetupUserInterface uses its LayoutInflater.
        /// </summary>
        private MainActivity activity = MainActivity.Current;
        private Android.Views.View _view;

        private TextureView textureView;
        private SurfaceTexture surfaceTexture;
        private Call activeCall;
        public AudioSetFocus audioSetFocus { get; private set; }

        AppCompatImageView _btnEndCall,_btnMute,_btnMessage;
        TextView _agentName;
        Android.Widget.ProgressBar _audioLoading;
       
        /// <summary>
        /// Resolved again on every read, so the token and room name are whatever the service holds
        /// when ConnectToAudio runs.
        /// </summary>
        private string TWILIO_AUDIO_TOKEN => DependencyService.Resolve<ITwilioAudioCall>().AudioToken;
        private string RoomName => DependencyService.Resolve<ITwilioAudioCall>().ConferenceId;
        private bool CallRecord { get; set; }
        public TwilioAudioCallHelper twilioAudioCallHelper { get; private set; }
        Obrefen.Support.ConnectApp.Interface.ITwilioAudioCall AudioCallManager =
         DependencyService.Resolve<ITwilioAudioCall>();

        /// <summary>
        /// Read once, so a later change to IsRecordAudio does not reach this call.
        /// </summary>
        public AudioCallPageRenderer(Context context) : base(context)
        {
            CallRecord = App.Container.Resolve<ChatPageViewModel>().IsRecordAudio;
            // Reset so that CloseScreen can navigate back once for this page instance.
            AudioCallManager.IsSessionCLosedAudio = false;
        }
        /// <summary>
        /// Sizes the inflated view to fill the renderer exactly; it relies on _view having been set
        /// in OnElementChanged.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // With l = 0 and r = 1080, the width spec is exactly 1080 px; the height spec is
            // derived the same way from t and b.
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            _view.Measure(msw, msh);
            _view.Layout(0, 0, r - l, b - t);
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);

            // Only the first attach to a live element goes on, so the layout is not inflated and
            // added twice.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // Any exception from inflating or adding the view is discarded, and LoadAudioUI still
            // runs.
            try
            {
                SetupUserInterface();
                AddView(_view);
            }
            catch (System.Exception)
            {
            }

            LoadAudioUI();

        }
        /// <summary>
        /// FindViewById on the renderer searches its child views, so this needs the view added in
        /// OnElementChanged.
        /// </summary>
        void LoadAudioUI()
        {
            _btnEndCall = FindViewById<AppCompatImageView>(Resource.Id.btnEnd);
            _btnMute = FindViewById<AppCompatImageView>(Resource.Id.btnMute);
            _btnMessage = FindViewById<AppCompatImageView>(Resource.Id.btnMessage);
            _agentName = FindViewById<TextView>(Resource.Id.AgentName);
            _audioLoading = FindViewById<Android.Widget.ProgressBar>(Resource.Id.audioLoading);

            _btnEndCall.Click += OnCancelButtonClick;
            _btnMute.Click += OnMuteClicked;
            _btnMessage.Click += OnMessageButtonClick;
            ShowAudioScreen();
            _agentName.Text = string.IsNullOrEmpty(AudioCallManager.AgentName) ? string.Empty: AudioCallManager.AgentName;
            audioSetFocus = AudioSetFocus.GetOrCreate(Android.App.Application.Context);
            // The listener is bound after MakeCall. The IsAudioConnected check then hides the
            // spinner at once if the helper already reports a connection.
            twilioAudioCallHelper = TwilioAudioCallHelper.GetOrCreate(Android.App.Application.Context);

            ConnectToAudio();
            twilioAudioCallHelper.Bind(this);
            _audioLoading.Visibility = ViewStates.Visible;
            _btnMessage.Clickable = false;
            if (TwilioAudioCallHelper.Instance.IsAudioConnected)
            {
                _audioLoading.Visibility = ViewStates.Invisible;
                _btnMessage.Clickable = true;
            }
        }
        void SetupUserInterface()
        {
            _view = activity.LayoutInflater.Inflate(Resource.Layout.AudioDialog, this, false);

            textureView = _view.FindViewById<TextureView>(Resource.Id.texture_surface);
            textureView.SurfaceTextureListener = this;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so ConnectToAudio can run only once for each
        /// renderer instance.
        /// </summary>
        private IDictionary<string, string> parameter = new Dictionary<string, string>();
        private bool IsSessionStarted { get; set; }

        void ConnectToAudio()
        {
            // The values sent are the conference id and "True" or "False", from bool.ToString.
            parameter.Add("roomName", RoomName);
            parameter.Add("Callrecord", CallRecord.ToString());
            TwilioAudioCallHelper.Instance.MakeCall(TWILIO_AUDIO_TOKEN, parameter);
        }
        /// <summary>
        /// Listener callback from the helper. The message button stays unclickable until the call
        /// connects.
        /// </summary>
        public void OnAudioConnected()
        {
            _audioLoading.Visibility = ViewStates.Invisible;
            _btnMessage.Clickable = true;
        }
        void OnMessageButtonClick(object sender, System.EventArgs e)
        {
            CloseScreen();
        }

        protected void CloseScreen()
        {
            // Repeated taps navigate to chat only once, until a new renderer resets the flag.
            if (AudioCallManager.IsSessionCLosedAudio)
                return;
            AudioCallManager.IsSessionCLosedAudio = true;
            App.Container.Resolve<ChatPageViewModel>().NavigateToChatFromAudioPage();
        }
        void OnMuteClicked(object sender, System.EventArgs e)
        {
            mute();
        }
        /// <summary>
        /// With a live call, disconnect also unbinds and clears the same two fields. Without one,
        /// only the shared flags are reset.
        /// </summary>
        void OnCancelButtonClick(object sender, System.EventArgs e)
        {
            if (TwilioAudioCallHelper.Instance.activeCall != null)
            {
                disconnect();
                AudioCallManager.IsAudioCallInprogress = false;
                AudioCallManager.ConferenceId = string.Empty;
                twilioAudioCallHelper.Unbind(this);
            }
            else if (TwilioAudioCallHelper.Instance.activeCall == null)
            {
                AudioCallManager.IsAudioCallInprogress = false;
                AudioCallManager.ConferenceId = string.Empty;
            }
        }
        /// <summary>
        /// Toggles from the shared MuteAudio flag, not from the call itself. The audiounmute icon
        /// marks the muted state, matching ShowAudioScreen. Without an active call nothing changes.
        /// </summary>
        void mute()
        {
            if (TwilioAudioCallHelper.Instance.activeCall != null)
            {
                if (AudioCallManager.MuteAudio)
                {
                    TwilioAudioCallHelper.Instance.activeCall.Mute(false);
                    _btnMute.SetImageResource(Resource.Drawable.audiomute);
                    AudioCallManager.MuteAudio = false;
                }
                else if (!AudioCallManager.MuteAudio)
                {
                    TwilioAudioCallHelper.Instance.activeCall.Mute(true);
                    _btnMute.SetImageResource(Resource.Drawable.audiounmute);
                    AudioCallManager.MuteAudio = true;
                }

            }
           
        }
        void disconnect()
        {
            if (TwilioAudioCallHelper.Instance.activeCall != null)
            {
                // The helper's activeCall is set to null, so mute and end-call later see no call.
                TwilioAudioCallHelper.Instance.activeCall.Disconnect();
                 TwilioAudioCallHelper.Instance.activeCall = null;
                twilioAudioCallHelper.Unbind(this);
            }
            AudioCallManager.IsAudioCallInprogress = false;
            AudioCallManager.ConferenceId = string.Empty;
        }
        void OnMessageReceived(object sender, System.EventArgs e) {
            _btnMessage.SetImageResource(Resource.Drawable.icon_ch_anim);
        }
        /// <summary>
        /// Restores the mute icon from the shared flag, so it stays right when the page is opened
        /// again during a call.
        /// </summary>
        private void ShowAudioScreen()
        {
            if (AudioCallManager.MuteAudio)
            {
                _btnMute.SetImageResource(Resource.Drawable.audiounmute);
            }
            else
            {
                _btnMute.SetImageResource(Resource.Drawable.audiomute);
            }
        }
        /// <summary>
        /// The chat subscription lives only as long as the texture surface, which
        /// OnSurfaceTextureDestroyed ends.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            //Subscruibe for MessageReceivedEvent once texture load
            DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ITwilioTextChat>().MessageReceivedEvent += OnMessageReceived;
            audioSetFocus = AudioSetFocus.GetOrCreate(Android.App.Application.Context);
        }
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            //UnSubscruibe for MessageReceivedEvent once texture destroy
            DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ITwilioTextChat>().MessageReceivedEvent -= OnMessageReceived;
            // Returning true tells Android the SurfaceTexture may be released and nothing more is
            // drawn into it.
            return true;
        }
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            audioSetFocus = AudioSetFocus.GetOrCreate(Android.App.Application.Context);
        }
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }
    }
}
