/*
 * Renders the video chat page natively on Android: it inflates a native layout over the Forms
 * page, wires its buttons to a shared video chat helper, and keeps two video views (a large
 * primary and a small thumbnail) in step with the local and remote tracks. Control enters through
 * OnElementChanged, which looks up the views, binds this renderer as the helper's listener through
 * UpdateState and joins the room through ConnectToRoom; the texture surface callbacks repeat that
 * sequence. Call state lives outside the renderer, on the ITwilioVideoChat service (mute flags,
 * ThumbnailClicked, RoomName, IsPermissionGranted) and on ChatPageViewModel (CurrentCallType,
 * AudioOverVideoEnabled), so a re-created page restores its icons and layout from them.
 * ThumbnailClicked false means remote video in the primary view and local video in the thumbnail;
 * true swaps them. Leaving the page is guarded by IsSessionCLosed, so navigation back to chat
 * happens at most once per renderer instance.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Autofac;
using TwilioVideo;
using Obrefen.Support.ConnectApp.Droid.TwilioCommunication.Helper;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VideoView = TwilioVideo.VideoView;

[assembly: ExportRenderer(typeof(VideoChatPage), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.VideoChatPageRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    /// <summary>
    /// Receives the helper's IListener callbacks (track set/remove, room and participant events)
    /// and the TextureView surface callbacks, and turns both into view visibility changes.
    /// </summary>
    public class VideoChatPageRenderer : PageRenderer, TextureView.ISurfaceTextureListener, TwilioVideoChatHelper.IListener

    {
        /// <summary>
        /// Read from the service on every access, so ConnectToRoom joins whatever room name is
        /// current at that moment; several handlers below clear it to an empty string when the call
        /// ends.
        /// </summary>
        private string RoomName
        {
            get => DependencyService.Resolve<ITwilioVideoChat>().RoomName;
        }

        /// <summary>
        /// Assigned by GetOrCreate in OnElementChanged and again in both surface callbacks;
        /// ShowVideoScreen and SetVideoScreen dereference it, so it must be assigned before either
        /// runs.
        /// </summary>
        public TwilioVideoChatHelper twilioVideoChatHelper { get; private set; }

        private Action Execute { get; set; }

        /// <summary>
        /// Captured when the renderer is constructed; used for inflation, permission requests, the
        /// voice-call volume stream and the liveness check in UpdateTrackRenderer.
        /// </summary>
        private MainActivity activity = MainActivity.Current;

        /// <summary>
        /// Shared by TryCancelCall and CloseScreen: whichever runs first sets it and the other then
        /// returns at once, so after CloseScreen a later TryCancelCall does not reach FinishCall.
        /// Reset to false in OnElementChanged.
        /// </summary>
        private bool IsSessionCLosed { get; set; }

        /// <summary>
        /// Resolved once at construction and holds the call state that outlives this page: mute
        /// flags, the swap flag, permission and message flags.
        /// </summary>
        private ITwilioVideoChat twilioVideoChatMgr = DependencyService.Resolve<ITwilioVideoChat>();

        /// <summary>
        /// Fetched fresh each time ConnectToRoom runs, so a token refreshed on the service is
        /// picked up on the next connect.
        /// </summary>
        private string TWILIO_ACCESS_TOKEN => DependencyService.Resolve<ITwilioVideoChat>().SessionToken;

        /// <summary>
        /// Name of the local track currently rendered, or null when none; SetLocalVideoTrack
        /// compares against it to skip repeated calls for the same track.
        /// </summary>
        private string _localVideoTrackId;

        /// <summary>
        /// Same role for the remote track; null here also drives the spinner in
        /// SetRemoteVideoTrack.
        /// </summary>
        private string _remoteVideoTrackId;

        private bool _thumbnailClicked;

        /// <summary>
        /// Root of the inflated layout; it is added as a child of this renderer and sized by hand
        /// in OnLayout.
        /// </summary>
        private Android.Views.View _view;

        private AppCompatImageView _btnEndCall, _btnVideoHold, _btnMute, _btnFlip,_btnMessage;
        private ImageView _primaryImage, _thumbnailImage;


        private VideoView _primaryVideo, _thumbnailVideo;

        private ViewGroup _root, _thumbnailContainer;

        private Android.Views.View _spinner;

        /// <summary>
        /// Makes UpdateState bind to the helper only once, although it is called from
        /// OnElementChanged and from both surface callbacks.
        /// </summary>
        private bool _dataUpdated;

        /// <summary>
        /// Carries this renderer as its SurfaceTextureListener, which is how the surface callbacks
        /// further down are reached.
        /// </summary>
        private TextureView textureView;

        private SurfaceTexture surfaceTexture;

        public VideoChatPageRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// PageRenderer does not size the native child added in OnElementChanged, so it is measured
        /// and laid out to fill the page exactly, at the renderer's own origin. Example: l=0, t=0,
        /// r=1080, b=1920 gives exact specs of 1080 by 1920 and a layout of (0, 0, 1080, 1920).
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            _view.Measure(msw, msh);
            _view.Layout(0, 0, r - l, b - t);
        }

        [Obsolete]
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Only the first attach of a page sets anything up; when an element is replaced
            // (OldElement set) or removed (Element null) nothing is re-inflated or re-wired.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // Instead of creating views from code we are inflating the native control by matching their id'
            try
            {
                // Inflation and AddView come before the lookups below because FindViewById
                // searches this renderer's children, which only include the layout once it has
                // been added.
                SetupUserInterface();

                AddView(_view);
            }

            catch (Exception ex)
            {

            }

            // Every handler and screen method below uses these fields, so all of them must resolve
            // from the inflated layout.
            _btnEndCall = FindViewById<AppCompatImageView>(Resource.Id.video_action_end);
            _btnVideoHold = FindViewById<AppCompatImageView>(Resource.Id.video_action_videoHold);
            _btnMute = FindViewById<AppCompatImageView>(Resource.Id.video_action_mute);
            _btnFlip = FindViewById<AppCompatImageView>(Resource.Id.video_action_flip_camera);
            _btnMessage = FindViewById<AppCompatImageView>(Resource.Id.video_action_message);
            _primaryVideo = FindViewById<VideoView>(Resource.Id.primary_video);
            _primaryImage = FindViewById<ImageView>(Resource.Id.primary_image);
            _spinner = FindViewById<Android.Views.View>(Resource.Id.spinner);
            _thumbnailVideo = FindViewById<VideoView>(Resource.Id.thumbnail_video);
            _thumbnailImage = FindViewById<ImageView>(Resource.Id.thumbnail_image);
            _root = FindViewById<ViewGroup>(Resource.Id.root);
            _thumbnailContainer = FindViewById<ViewGroup>(Resource.Id.thumbnail_container);

            // Both video views stay hidden until UpdateTrackRenderer attaches a track, so an empty
            // surface is never shown.
            _primaryVideo.Visibility = ViewStates.Invisible;
            _thumbnailVideo.Visibility = ViewStates.Invisible;

            _btnFlip.Click += OnFlipButtonClick;
            _btnEndCall.Click += OnCancelButtonClick;
            _btnVideoHold.Click += OnVideoHoldClick;
            _btnMute.Click += OnMuteClicked;
            _btnMessage.Click += OnMessageButtonClick;
            _thumbnailVideo.Click += OnThumbnailClicked;
            // Flipping needs at least two cameras. Example: a Count of 2 enables the button, 1
            // disables it; it is shown only when the current call type is also Video, otherwise it
            // is removed from layout with Gone.
            var cameraAvailable = TwilioVideoChatHelper.Cameras.Count() > 1;
            _btnFlip.Enabled = cameraAvailable;
            _btnFlip.Visibility = cameraAvailable && App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video ? ViewStates.Visible : ViewStates.Gone;
            // Hardware volume keys adjust the voice-call stream while this page is shown.
            activity.VolumeControlStream = global::Android.Media.Stream.VoiceCall;
            // The helper has to exist before ShowVideoScreen and SetVideoScreen, which both read
            // it.
            twilioVideoChatHelper = TwilioVideoChatHelper.GetOrCreate(Android.App.Application.Context);

            // ShowVideoScreen pushes the stored mute flags to the helper and sets the button icons
            // and local placeholders; SetVideoScreen then sets the remote side and the audio-only
            // override.
            ShowVideoScreen();
            SetVideoScreen();
            // Re-armed for this page so one later close or cancel can still run.
            IsSessionCLosed = false;

            // The renderer is bound as listener before ConnectToRoom makes the join calls.
            UpdateState();

            ConnectToRoom();
        }

        /// <summary>
        /// Subscribed while the texture surface exists. The service flag limits this to one
        /// animation start until the message button, a cancel or a disconnect sets the flag back to
        /// false.
        /// </summary>
        private void OnMessageReceived(object sender, EventArgs e)
        {
            if (!twilioVideoChatMgr.IsMessageReceived)
            {
                twilioVideoChatMgr.IsMessageReceived = true;
                AnimateImage();
            }
        }

        /// <summary>
        /// The layout is inflated with attachToRoot false and added explicitly in OnElementChanged;
        /// registering as the texture listener routes the surface callbacks to this class.
        /// </summary>
        private void SetupUserInterface()
        {
            _view = activity.LayoutInflater.Inflate(Resource.Layout.ActivityVideo, this, false);
            textureView = _view.FindViewById<TextureView>(Resource.Id.texture_view);
            textureView.SurfaceTextureListener = this;
        }

        /// <summary>
        /// The token goes to the helper before any join. A customer-initiated call creates local
        /// media if either track is missing, joins, applies the stored mic mute and previews the
        /// local camera in the thumbnail; an agent-initiated call only joins, and its local media
        /// is created later when the user taps the video or mic button. In both cases the call is
        /// then marked in progress on the service.
        /// </summary>
        private void ConnectToRoom()
        {
            twilioVideoChatHelper.UpdateToken(TWILIO_ACCESS_TOKEN);
            if (!twilioVideoChatMgr.IsAgentInitiatedCall)
            {
                if (twilioVideoChatHelper.CurrentVideoTrack == null || twilioVideoChatHelper.CurrentAudioTrack == null)
                {
                    twilioVideoChatHelper.CreateLocalMedia(Android.App.Application.Context);
                }
                twilioVideoChatHelper.JoinRoomCustomerInitiated(activity, RoomName);
                // Keeps the live microphone state in line with the stored flag and the mic icon
                // chosen by ShowVideoScreen.
                twilioVideoChatHelper.Mute(twilioVideoChatMgr.MuteAudio);
                ShowVideoScreen();
                // The local preview always goes to the thumbnail here, whatever ThumbnailClicked
                // holds.
                UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _thumbnailVideo, activity);
            }
            else if (twilioVideoChatMgr.IsAgentInitiatedCall)
            {
                twilioVideoChatHelper.JoinRoomAgentInitiated(activity, RoomName);
            }
            SetVideoScreen();

            DependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress = true;

        }

        /// <summary>
        /// Second and later calls return at once, so binding, the UpdatingState hook and the
        /// SetVideoScreen that follows run a single time per renderer instance.
        /// </summary>
        private void UpdateState()
        {
            if (_dataUpdated)
            {
                return;
            }

            _dataUpdated = true;

            twilioVideoChatHelper.Bind(this);

            UpdatingState();
            SetVideoScreen();
        }

        /// <summary>
        /// Hook for subclasses, run once right after binding; empty in this class.
        /// </summary>
        protected virtual void UpdatingState()
        {

        }

        /// <summary>
        /// Ends the call on the helper and then navigates back to chat, once per renderer. With
        /// audio over video enabled, ending an Audio call sets IsAudioEnded, and the call type is
        /// reset to None for either type so the next page starts without a channel.
        /// </summary>
        protected void TryCancelCall()
        {

            if (IsSessionCLosed)
            {
                return;
            }
            IsSessionCLosed = true;
            twilioVideoChatHelper.FinishCall();
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
            {
                if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio)
                {
                    App.Container.Resolve<ChatPageViewModel>().IsAudioEnded = true;
                }
                App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.None;
            }
            DependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress = false;
            App.Container.Resolve<ChatPageViewModel>().NavigateToChatFromVideoPage();
        }

        /// <summary>
        /// Clears the message flag and the room name so a later page starts clean, then leaves
        /// through the same single-run guard as the other close paths.
        /// </summary>
        void OnCallCanceled()
        {
            twilioVideoChatMgr.IsMessageReceived = false;
            twilioVideoChatMgr.RoomName = string.Empty;
            CloseScreen();
        }

        protected void SoftCloseScreen()
        {
            CloseScreen();
        }

        /// <summary>
        /// Navigates back to chat without calling FinishCall on the helper; once it runs,
        /// TryCancelCall on the same instance returns early.
        /// </summary>
        protected void CloseScreen()
        {
            if (IsSessionCLosed)
            {
                return;
            }
            IsSessionCLosed = true;

            App.Container.Resolve<ChatPageViewModel>().NavigateToChatFromVideoPage();
        }

        /// <summary>
        /// Unbinds this renderer from the helper before finishing the call.
        /// </summary>
        protected virtual void FinishCall(bool hangup)
        {
            twilioVideoChatHelper.Unbind(this);
            twilioVideoChatHelper.FinishCall();
        }

        #region VideoTracks

        /// <summary>
        /// The track name is used as its identity. Example: two calls with a track named "cam"
        /// render once; a null after that sets the id to null and hides the target view through
        /// UpdateTrackRenderer, and a later "cam" renders again. With ThumbnailClicked true the
        /// local track goes to the primary view, otherwise to the thumbnail.
        /// </summary>
        public void SetLocalVideoTrack(LocalVideoTrack track)
        {
            var sid = track?.Name;

            if (_localVideoTrackId == sid)
            {
                return;
            }

            _localVideoTrackId = sid;
            if (twilioVideoChatMgr.ThumbnailClicked)
            {
                UpdateTrackRenderer(track, _primaryVideo, activity);
            }
            else if (!twilioVideoChatMgr.ThumbnailClicked)
            {
                UpdateTrackRenderer(track, _thumbnailVideo, activity);
            }
        }

        /// <summary>
        /// Mirror of SetLocalVideoTrack with the views reversed: the remote track goes to the
        /// primary view unless the views are swapped.
        /// </summary>
        public void SetRemoteVideoTrack(VideoTrack track)
        {
            var sid = track?.Name;

            if (_remoteVideoTrackId == sid)
            {
                return;
            }

            _remoteVideoTrackId = sid;

            if (twilioVideoChatMgr.ThumbnailClicked)
            {
                UpdateTrackRenderer(track, _thumbnailVideo, activity);
            }
            else if (!twilioVideoChatMgr.ThumbnailClicked)
            {
                UpdateTrackRenderer(track, _primaryVideo, activity);
            }

            // The spinner is shown while no remote track is known and hidden as soon as one is
            // set.
            _spinner.Visibility = (_remoteVideoTrackId == null) ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// The argument is not used; whichever local track was stored is cleared by passing null.
        /// </summary>
        public void RemoveLocalVideoTrack(LocalVideoTrack track)
        {
            SetLocalVideoTrack(null);
        }

        public void RemoveRemoteVideoTrack(VideoTrack track)
        {
            // Likewise clears the stored remote track, which also brings the spinner back.
            SetRemoteVideoTrack(null);
        }

        #endregion

        #region ITwilioVideoChat callbacks

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void OnRoomConnected(string roomId)
        {

        }

        /// <summary>
        /// Leaves the page first, then resets the shared state to defaults (both muted, remote
        /// video off, no room, no unread message, no agent popup) so a later page opens in the
        /// muted state.
        /// </summary>
        public void OnRoomDisconnected(TwilioVideoChatHelper.StopReason reason)
        {
            CloseScreen();
            twilioVideoChatMgr.MuteAudio = true;
            twilioVideoChatMgr.MuteVideo = true;
            twilioVideoChatHelper.RemoteVideoEnable = false;
            twilioVideoChatMgr.IsMessageReceived = false;
            twilioVideoChatMgr.RoomName = string.Empty;
            App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
        }

        public virtual void OnParticipantConnected(string participantId)
        {
            // A participant joining hides the spinner even before any remote track arrives.
            _spinner.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Unlike a room disconnect, this leaves the page open; it only clears the in-progress
        /// flag, hides the progress indicator on the view model, clears the room name and marks
        /// remote video off.
        /// </summary>
        public virtual void OnParticipantDisconnected(string participantId)
        {
            DependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress = false;
            App.Container.Resolve<ChatPageViewModel>().HideAudioVideoIsInProgress();
            App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
            twilioVideoChatMgr.RoomName = string.Empty;
            twilioVideoChatHelper.RemoteVideoEnable = false;
            
        }

        /// <summary>
        /// Both track toggles call SetVideoScreen, which reads RemoteVideoEnable to choose between
        /// video and the loading placeholder.
        /// </summary>
        public void OnVideoTrackDisabled()
        {
            SetVideoScreen();
        }

        public void OnVideoTrackEnabled()
        {
            SetVideoScreen();
        }

        #endregion

        #region Click Listener 

        /// <summary>
        /// A track is attached only while the activity is neither destroyed nor finishing, but the
        /// view is made visible for any non-null track either way; a null track hides the view.
        /// Example: passing null with the thumbnail view makes the thumbnail invisible without
        /// touching any track.
        /// </summary>
        private void UpdateTrackRenderer(VideoTrack videoTrack, VideoView renderer, Android.App.Activity act)
        {
            if (videoTrack != null)
            {
                if (!act.IsDestroyed && !act.IsFinishing)
                {
                    videoTrack.AddRenderer(renderer);
                }
                renderer.Visibility = ViewStates.Visible;
            }
            else
            {
                renderer.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Detaches a track under the same activity check; in OnThumbnailClicked each removal is
        /// followed by an UpdateTrackRenderer on the same view.
        /// </summary>
        private void RemoveTrackRenderer(VideoTrack videoTrack, VideoView renderer, Android.App.Activity act)
        {
            if (videoTrack != null)
            {
                if (!act.IsDestroyed && !act.IsFinishing)
                {
                    videoTrack.RemoveRenderer(renderer);
                }
                renderer.Visibility = ViewStates.Visible;
            }
            else
            {
                renderer.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// TryCancelCall goes first so the helper finishes the call and navigation happens; the
        /// remaining lines reset the shared flags to their defaults: both muted, no swap, no room,
        /// no unread message, remote video off.
        /// </summary>
        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            TryCancelCall();
            App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
            twilioVideoChatMgr.MuteAudio = true;
            twilioVideoChatMgr.MuteVideo = true;
            twilioVideoChatMgr.ThumbnailClicked = false;
            twilioVideoChatMgr.RoomName = string.Empty;
            twilioVideoChatMgr.IsMessageReceived = false;
            twilioVideoChatHelper.RemoteVideoEnable = false;
        }

        /// <summary>
        /// An agent-initiated call with no local video yet starts media: a Video call type goes
        /// through the permission-checking conference start, otherwise the video join runs directly
        /// or after the activity's permission prompt. In every other case the tap toggles the
        /// camera, and with permission granted it first switches the call type to Video and shows
        /// the thumbnail area. SetVideoScreen runs at the end for both paths.
        /// </summary>
        private void OnVideoHoldClick(object sender, EventArgs e)
        {
            if (twilioVideoChatMgr.IsAgentInitiatedCall && twilioVideoChatHelper.CurrentVideoTrack == null)
            {
                if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video)
                {
                    StartConferenceWithPermission();

                }
                else if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    JoinVideoCall();
                }
                else
                {
                    activity.CheckVideoCallPermissions(() => JoinVideoCall());
                }
            }
            else
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    App.Container.Resolve<ChatPageViewModel>().IsAudioEnded = false;
                    App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.Video;
                    _thumbnailContainer.Visibility = ViewStates.Visible;
                    _btnFlip.Visibility = _btnFlip.Enabled ? ViewStates.Visible : ViewStates.Gone;
                }

                // MuteVideo false means the camera is on, so this tap turns it off. The stored
                // flag only changes with permission granted, but the placeholder and the DL_video
                // icon are set either way, in whichever view holds the local track.
                if (!twilioVideoChatMgr.MuteVideo)
                {
                    //MUTE VIDEO
                    if (twilioVideoChatMgr.IsPermissionGranted)
                    {
                        twilioVideoChatHelper.VideoMute();
                        twilioVideoChatMgr.MuteVideo = true;
                    }

                    if (!twilioVideoChatMgr.ThumbnailClicked)
                    {
                        _thumbnailImage.Visibility = ViewStates.Visible;
                        _thumbnailVideo.Visibility = ViewStates.Invisible;
                        _thumbnailImage.SetImageResource(Resource.Drawable.DL_Video_off);
                    }
                    else if (twilioVideoChatMgr.ThumbnailClicked)
                    {
                        _primaryImage.Visibility = ViewStates.Visible;
                        _primaryVideo.Visibility = ViewStates.Invisible;
                        _primaryImage.SetImageResource(Resource.Drawable.DL_Video_off);
                    }
                    _btnVideoHold.SetImageResource(Resource.Drawable.DL_video);
                }
                else if (twilioVideoChatMgr.MuteVideo)
                {
                    if (twilioVideoChatMgr.IsPermissionGranted)
                    {
                        App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.Video;
                        twilioVideoChatHelper.VideoUnMute();
                        UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, twilioVideoChatMgr.ThumbnailClicked ? _primaryVideo : _thumbnailVideo, activity);
                        twilioVideoChatMgr.MuteVideo = false;
                    }
                    if (!twilioVideoChatMgr.ThumbnailClicked)
                    {
                        _thumbnailVideo.Visibility = ViewStates.Visible;
                        _thumbnailImage.Visibility = ViewStates.Invisible;
                    }
                    else if (twilioVideoChatMgr.ThumbnailClicked)
                    {
                        _primaryVideo.Visibility = ViewStates.Visible;
                        _primaryImage.Visibility = ViewStates.Invisible;
                    }
                    // Sets MuteVideo and the button icon again from the permission flag, and
                    // always works on the thumbnail views, whatever ThumbnailClicked holds.
                    CheckPermissionGrantedVideo();

                }
            }

            // Re-applies the remote-side visibility and the audio-only override after the local
            // views changed.
            SetVideoScreen();


        }

        /// <summary>
        /// An agent-initiated call with no audio track yet starts media and returns without
        /// toggling: an Audio call type goes through the permission-checking conference start,
        /// otherwise the audio join runs directly or after the permission prompt. Otherwise the tap
        /// toggles the microphone; without permission granted nothing changes, not even the icon.
        /// </summary>
        private void OnMuteClicked(object sender, EventArgs e)
        {
            if (twilioVideoChatMgr.IsAgentInitiatedCall && twilioVideoChatHelper.CurrentAudioTrack == null)
            {
                if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio)
                {
                    StartConferenceWithPermission();

                }
                else if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    JoinAudioCall();
                }
                else
                {
                    activity.CheckVideoCallPermissions(() => JoinAudioCall());
                }
                return;
            }

            if (twilioVideoChatMgr.MuteAudio)
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.Mute(false);
                    twilioVideoChatMgr.MuteAudio = false;
                    _btnMute.SetImageResource(Resource.Drawable.DL_mic_on);
                }
            }
            else
            {
                if (!twilioVideoChatMgr.MuteAudio)
                {
                    if (twilioVideoChatMgr.IsPermissionGranted)
                    {
                        twilioVideoChatHelper.Mute(true);
                        twilioVideoChatMgr.MuteAudio = true;
                        _btnMute.SetImageResource(Resource.Drawable.DL_mic_off);
                    }

                }
            }

        }

        /// <summary>
        /// Camera switching is left to the helper; the button is only usable when more than one
        /// camera was found.
        /// </summary>
        private void OnFlipButtonClick(object sender, EventArgs e)
        {
            twilioVideoChatHelper.FlipCamera();
        }

        /// <summary>
        /// Clearing the flag lets the next incoming message animate the icon again; the page closes
        /// without calling FinishCall on the helper.
        /// </summary>
        private void OnMessageButtonClick(object sender, EventArgs e)
        {
            twilioVideoChatMgr.IsMessageReceived = false;           
            CloseScreen();
        }

        /// <summary>
        /// Swaps which view shows which track, and only while remote video is enabled and the local
        /// camera is not muted. Example: with ThumbnailClicked false the thumbnail shows the local
        /// track and the primary the remote one; a tap detaches and re-attaches so the thumbnail
        /// shows remote, the primary shows local, and the flag becomes true. The next qualifying
        /// tap reverses it.
        /// </summary>
        private void OnThumbnailClicked(object sender, EventArgs e)
        {

            if (!twilioVideoChatMgr.ThumbnailClicked && twilioVideoChatHelper.RemoteVideoEnable && !twilioVideoChatMgr.MuteVideo)
            {
                RemoveTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _thumbnailVideo, activity);
                UpdateTrackRenderer(twilioVideoChatHelper.RemoteVideoTrack, _thumbnailVideo, activity);

                RemoveTrackRenderer(twilioVideoChatHelper.RemoteVideoTrack, _primaryVideo, activity);
                UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _primaryVideo, activity);
                twilioVideoChatMgr.ThumbnailClicked = true;
            }
            else if (twilioVideoChatMgr.ThumbnailClicked && twilioVideoChatHelper.RemoteVideoEnable && !twilioVideoChatMgr.MuteVideo)
            {
                RemoveTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _primaryVideo, activity);
                UpdateTrackRenderer(twilioVideoChatHelper.RemoteVideoTrack, _primaryVideo, activity);

                RemoveTrackRenderer(twilioVideoChatHelper.RemoteVideoTrack, _thumbnailVideo, activity);
                UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _thumbnailVideo, activity);
                twilioVideoChatMgr.ThumbnailClicked = false;
            }

        }

        #endregion

        /// <summary>
        /// Empty; this page does not show a call timer.
        /// </summary>
        public void SetCallTime(int seconds)
        {
        }

        #region ISurfaceTextureListener

        /// <summary>
        /// Each time a surface becomes available the renderer subscribes to incoming text messages
        /// and runs the setup again; UpdateState returns early after its first run, but
        /// ConnectToRoom sends the token and calls the join path again.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            DependencyService.Resolve<ITwilioTextChat>().MessageReceivedEvent += OnMessageReceived;
            twilioVideoChatHelper = TwilioVideoChatHelper.GetOrCreate(activity);
            UpdateState();
            ConnectToRoom();
            SetVideoScreen();
        }

        /// <summary>
        /// Unsubscribes from messages so a detached surface stops triggering the animation;
        /// returning true tells Android the SurfaceTexture may be released after this call.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            DependencyService.Resolve<ITwilioTextChat>().MessageReceivedEvent -= OnMessageReceived;
            return true;
        }

        /// <summary>
        /// Repeats the setup from OnSurfaceTextureAvailable without the message subscription, so
        /// every size change also calls ConnectToRoom again.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            twilioVideoChatHelper = TwilioVideoChatHelper.GetOrCreate(activity);
            UpdateState();
            ConnectToRoom();
            SetVideoScreen();
        }
        #endregion

        /// <summary>
        /// Handles each of the four MuteAudio and MuteVideo combinations: with permission granted
        /// it pushes them to the helper, and in every case it sets both button icons and shows
        /// video or the video-off placeholder in the view holding the local track. Example:
        /// MuteAudio true, MuteVideo false, ThumbnailClicked false gives camera on and mic muted,
        /// icons DL_videoOn and DL_mic_off, and thumbnail video visible. The audio-only override at
        /// the end wins over all four cases.
        /// </summary>
        public void ShowVideoScreen()
        {
            if (twilioVideoChatMgr.MuteAudio && twilioVideoChatMgr.MuteVideo)
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.VideoMute();
                    twilioVideoChatHelper.Mute(true);
                }
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_video);
                _btnMute.SetImageResource(Resource.Drawable.DL_mic_off);

                if (twilioVideoChatMgr.ThumbnailClicked)
                {
                    _primaryVideo.Visibility = ViewStates.Invisible;
                    _primaryImage.Visibility = ViewStates.Visible;
                    _primaryImage.SetImageResource(Resource.Drawable.DL_Video_off);
                }
                else if (!twilioVideoChatMgr.ThumbnailClicked)
                {
                    _thumbnailVideo.Visibility = ViewStates.Invisible;
                    _thumbnailImage.Visibility = ViewStates.Visible;
                    _thumbnailImage.SetImageResource(Resource.Drawable.DL_Video_off);
                }
                SetVideoScreen();

            }
            else if (twilioVideoChatMgr.MuteAudio && !twilioVideoChatMgr.MuteVideo)
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.VideoUnMute();
                    twilioVideoChatHelper.Mute(true);
                }
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_videoOn);
                _btnMute.SetImageResource(Resource.Drawable.DL_mic_off);

                if (twilioVideoChatMgr.ThumbnailClicked)
                {
                    _primaryVideo.Visibility = ViewStates.Visible;
                    _primaryImage.Visibility = ViewStates.Invisible;
                }
                else if (!twilioVideoChatMgr.ThumbnailClicked)
                {
                    _thumbnailImage.Visibility = ViewStates.Invisible;
                    _thumbnailVideo.Visibility = ViewStates.Visible;
                }
                SetVideoScreen();
            }
            else if (!twilioVideoChatMgr.MuteAudio && twilioVideoChatMgr.MuteVideo)
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.VideoMute();
                    twilioVideoChatHelper.Mute(false);
                }
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_video);
                _btnMute.SetImageResource(Resource.Drawable.DL_mic_on);

                if (twilioVideoChatMgr.ThumbnailClicked)
                {
                    _primaryVideo.Visibility = ViewStates.Invisible;
                    _primaryImage.Visibility = ViewStates.Visible;
                    _primaryImage.SetImageResource(Resource.Drawable.DL_Video_off);
                }
                else if(!twilioVideoChatMgr.ThumbnailClicked)
                {
                    _thumbnailVideo.Visibility = ViewStates.Invisible;
                    _thumbnailImage.Visibility = ViewStates.Visible;
                    _thumbnailImage.SetImageResource(Resource.Drawable.DL_Video_off);
                }

                SetVideoScreen();
            }
            else if (!twilioVideoChatMgr.MuteAudio && !twilioVideoChatMgr.MuteVideo)
            {
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.VideoUnMute();
                    twilioVideoChatHelper.Mute(false);
                }
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_videoOn);
                _btnMute.SetImageResource(Resource.Drawable.DL_mic_on);

                if (twilioVideoChatMgr.ThumbnailClicked)
                {
                    _primaryVideo.Visibility = ViewStates.Visible;
                    _primaryImage.Visibility = ViewStates.Invisible;
                }
                else if (!twilioVideoChatMgr.ThumbnailClicked)
                {
                    _thumbnailImage.Visibility = ViewStates.Invisible;
                    _thumbnailVideo.Visibility = ViewStates.Visible;
                }
            }

            // In an audio call with audio over video enabled, the primary video and the thumbnail
            // area are hidden and the camera is muted whatever MuteVideo says, while the mic still
            // follows MuteAudio.
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled
                && App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio)
            {
                _primaryVideo.Visibility = ViewStates.Invisible;
                _thumbnailContainer.Visibility = ViewStates.Gone;
                if (twilioVideoChatMgr.IsPermissionGranted)
                {
                    twilioVideoChatHelper.VideoMute();
                    twilioVideoChatHelper.Mute(twilioVideoChatMgr.MuteAudio);
                }

            }

        }

        /// <summary>
        /// Picks the view holding the remote track from ThumbnailClicked (primary unless swapped)
        /// and shows it while RemoteVideoEnable is true, otherwise the loading placeholder in its
        /// place. Example: remote off and not swapped gives the primary image with Tw_ic_loadVideos
        /// and the primary video hidden.
        /// </summary>
        public void SetVideoScreen()
        {
            if (twilioVideoChatHelper.RemoteVideoEnable && !twilioVideoChatMgr.ThumbnailClicked)
            {
                _primaryVideo.Visibility = ViewStates.Visible;
                _primaryImage.Visibility = ViewStates.Invisible;
            }
            else if (!twilioVideoChatHelper.RemoteVideoEnable && !twilioVideoChatMgr.ThumbnailClicked)
            {
                _primaryImage.Visibility = ViewStates.Visible;
                _primaryImage.SetImageResource(Resource.Drawable.Tw_ic_loadVideos);
                _primaryVideo.Visibility = ViewStates.Invisible;
            }
           
            else if (twilioVideoChatHelper.RemoteVideoEnable && twilioVideoChatMgr.ThumbnailClicked)
            {
                _thumbnailVideo.Visibility = ViewStates.Visible;
                _thumbnailImage.Visibility = ViewStates.Invisible;
            }
            else if (!twilioVideoChatHelper.RemoteVideoEnable && twilioVideoChatMgr.ThumbnailClicked)
            {
                _thumbnailImage.Visibility = ViewStates.Visible;
                _thumbnailImage.SetImageResource(Resource.Drawable.Tw_ic_loadVideos);
                _thumbnailVideo.Visibility = ViewStates.Invisible;
            }

            // Checked last so it overrides the cases above: an audio call with audio over video
            // enabled hides all video and leaves only the primary image, with whichever drawable
            // it was last given.
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled
               && App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Audio)
            {
                _primaryVideo.Visibility = ViewStates.Invisible;
                _thumbnailVideo.Visibility = ViewStates.Gone;
                _thumbnailImage.Visibility = ViewStates.Gone;
                _thumbnailContainer.Visibility = ViewStates.Gone;
                _primaryImage.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Frame updates are not used.
        /// </summary>
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }


        #region Async Permission

        /// <summary>
        /// Checks Camera and RecordAudio directly rather than the shared IsPermissionGranted flag:
        /// with both granted media starts at once, otherwise StartCameraLater is deferred to the
        /// activity's permission prompt. For a Video call CheckPermissionGrantedVideo runs right
        /// away in both branches, before any prompt result, so it reflects IsPermissionGranted as
        /// it stands at that moment.
        /// </summary>
        private void StartConferenceWithPermission()//BUG4015-251 start Conference with audio n video
        {
            var permissionsGranted = ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted &&
                ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted;
            if (permissionsGranted)
            {
                StartCameraLater();

                if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video)
                {
                  
                    CheckPermissionGrantedVideo();
                }
            }

            else
            {
                CheckCallPermissions();
                if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video)
                {

                    CheckPermissionGrantedVideo();
                }
            }

        }

        /// <summary>
        /// StartCameraLater is handed over as the callback, so media starts only when the
        /// activity's permission check invokes it.
        /// </summary>
        void CheckCallPermissions()
        {
            activity.CheckVideoCallPermissions(() => StartCameraLater());

        }

        //Start agent initiated Conference call with both audio & video after permission is granted
        private void StartCameraLater()
        {
            // Both branches create local media if either track is missing and publish audio before
            // video. A Video call applies the stored mic mute, publishes the camera and previews
            // it in the thumbnail; an Audio call unmutes the mic if permitted, then publishes
            // video and mutes it at once so only audio is live, recording MuteVideo as true.
            if (App.Container.Resolve<ChatPageViewModel>().CurrentCallType == ChatPageViewModel.ConferenceChannel.Video)
            {
                if (twilioVideoChatHelper.CurrentVideoTrack == null || twilioVideoChatHelper.CurrentAudioTrack == null)
                {
                    twilioVideoChatHelper.CreateLocalMedia(Android.App.Application.Context);
                }
                twilioVideoChatHelper.JoinRoomWithAudio();
                twilioVideoChatHelper.Mute(twilioVideoChatMgr.MuteAudio);                
                twilioVideoChatHelper.JoinRoomWithVideo();
                UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _thumbnailVideo, activity);
                CheckPermissionGrantedVideo();
            }
            else
            {
                if (twilioVideoChatHelper.CurrentVideoTrack == null || twilioVideoChatHelper.CurrentAudioTrack == null)
                {
                    twilioVideoChatHelper.CreateLocalMedia(Android.App.Application.Context);
                }
                twilioVideoChatHelper.JoinRoomWithAudio();
                CheckPermissionGrantedAudio();
                twilioVideoChatHelper.JoinRoomWithVideo();               
                twilioVideoChatHelper.VideoMute();
                twilioVideoChatMgr.MuteVideo = true;
            }
        }

        /// <summary>
        /// Video is published and immediately muted so the call is audio only with the camera track
        /// ready; the mic is unmuted only when permission is granted, otherwise it keeps its state.
        /// </summary>
        private void JoinAudioCall()
        {
            if (twilioVideoChatHelper.CurrentVideoTrack == null || twilioVideoChatHelper.CurrentAudioTrack == null)
            {
                twilioVideoChatHelper.CreateLocalMedia(Android.App.Application.Context);
            }
            twilioVideoChatHelper.JoinRoomWithAudio();
            
            twilioVideoChatHelper.JoinRoomWithVideo();
            twilioVideoChatHelper.VideoMute();
            twilioVideoChatMgr.MuteVideo = true;
            CheckPermissionGrantedAudio();
        }

        /// <summary>
        /// Publishes the camera first and previews it in the thumbnail, then audio with the stored
        /// mic mute, and switches the call to Video (clearing IsAudioEnded) so later screen updates
        /// skip the audio-only override. The flip button is shown only if it was enabled for
        /// multiple cameras.
        /// </summary>
        private void JoinVideoCall()
        {
            if (twilioVideoChatHelper.CurrentVideoTrack == null || twilioVideoChatHelper.CurrentAudioTrack == null)
            {
                twilioVideoChatHelper.CreateLocalMedia(Android.App.Application.Context);
            }
            twilioVideoChatHelper.JoinRoomWithVideo();
            twilioVideoChatMgr.MuteVideo = false;
            UpdateTrackRenderer(twilioVideoChatHelper.CurrentVideoTrack, _thumbnailVideo, activity);

            twilioVideoChatHelper.JoinRoomWithAudio();
            twilioVideoChatHelper.Mute(twilioVideoChatMgr.MuteAudio);
            App.Container.Resolve<ChatPageViewModel>().IsAudioEnded = false;
            App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.Video;
            _thumbnailContainer.Visibility = ViewStates.Visible;
            _btnFlip.Visibility = _btnFlip.Enabled ? ViewStates.Visible : ViewStates.Gone;
            CheckPermissionGrantedVideo();
        }

        /// <summary>
        /// Derives MuteVideo from IsPermissionGranted (granted means camera on) and sets the icon
        /// and thumbnail views to match; it does not call VideoMute or VideoUnMute on the helper
        /// and does not look at ThumbnailClicked.
        /// </summary>
        private void CheckPermissionGrantedVideo()
        {
            if (twilioVideoChatMgr.IsPermissionGranted)
            {
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_videoOn);
                twilioVideoChatMgr.MuteVideo = false;
            
                 _thumbnailImage.Visibility = ViewStates.Invisible;//bug4015-403
                 _thumbnailVideo.Visibility = ViewStates.Visible;
            }
            else
            {
                _btnVideoHold.SetImageResource(Resource.Drawable.DL_video);
                twilioVideoChatMgr.MuteVideo = true;

                 _thumbnailImage.Visibility = ViewStates.Visible;//bug4015-403
                 _thumbnailVideo.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Only acts when permission is granted, then unmutes the mic and sets the mic-on icon;
        /// without permission the flag and icon stay as they are.
        /// </summary>
        private void CheckPermissionGrantedAudio()
        {
            if (twilioVideoChatMgr.IsPermissionGranted)
            {
                twilioVideoChatHelper.Mute(false);
                twilioVideoChatMgr.MuteAudio = false;
                _btnMute.SetImageResource(Resource.Drawable.DL_mic_on);
            }
        }

        #endregion

        //Animate the message icon
        public void AnimateImage()
        {
            // Two frames of 200 ms each form the blinking icon; an AnimationDrawable is not
            // one-shot by default, so it keeps looping.
            var animation = new AnimationDrawable();
            animation.AddFrame(Resources.GetDrawable(Resource.Drawable.PP_Call_message_blank), 200);
            animation.AddFrame(Resources.GetDrawable(Resource.Drawable.PP_Call_message), 200);
            _btnMessage.SetImageDrawable(animation);
            animation.Start();

            // Scales the button from its current scale up to 1.5 on both axes.
            ValueAnimator animator = ObjectAnimator.OfPropertyValuesHolder(
               _btnMessage
              , PropertyValuesHolder.OfFloat("scaleX", 1.5f)
              , PropertyValuesHolder.OfFloat("scaleY", 1.5f)
           );

            animator.SetDuration(200);
            // An infinite count with reverse mode makes the icon pulse, for example 1.0 to 1.5 and
            // back every 400 ms; nothing in this class stops either animation.
            animator.RepeatCount = ObjectAnimator.Infinite;
            animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            animator.SetInterpolator(new AccelerateDecelerateInterpolator());
            animator.Start();
        }
        
    }
}
