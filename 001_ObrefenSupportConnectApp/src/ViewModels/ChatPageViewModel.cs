/*
 * Drives the chat screen. It sends the user's text through the text chat service and handles each
 * incoming message in OnMessageReceived, toggling input controls and tearing down declined or
 * ended calls. New entries are inserted at index 0 of Messages, so the newest sits first.
 * SendUserInfoAync posts the live-agent form, keeps the reply in UserInfoResult, enables the audio
 * and video buttons from it and starts the periodic-message timer. Three one-second timers drive
 * the inactivity countdown, the periodic prompt and the call-progress snackbar, and the countdown
 * and the snackbar share the field counter. ClearSessionData returns this shared state and the
 * stored timeout settings to their starting values between sessions.
 */
using Acr.UserDialogs;
using Autofac;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.UserControls;
using Obrefen.Support.ConnectApp.Views;
using Timer = System.Timers.Timer;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public partial class ChatPageViewModel: BaseViewModel
    {
        private readonly IDependencyService _dependencyService;
        private IAnalyticsService analyticsService;
        /// <summary>
        /// Shared tick count with two jobs. HandleTimerElapse adds one per second for the
        /// inactivity countdown. The progress snackbar sets it to 1 to keep animating and stops
        /// once something sets it back to 0.
        /// </summary>
        private int counter;
        /// <summary>
        /// Seconds counted since the last periodic prompt, compared against periodicIntervalValue
        /// in HandlePeriodicTimerElapse.
        /// </summary>
        private int periodicCounter;
        /// <summary>
        /// timer runs the inactivity countdown, and DisplayVideoProgressSnackbar also reassigns it.
        /// audioVideoProgressTimer blinks the call-progress text. periodicIntervalTimer sends the
        /// periodic prompt. All three tick once per second.
        /// </summary>
        private Timer timer, audioVideoProgressTimer, periodicIntervalTimer;
        private bool _shouldDisplayEntryBox;
        private bool _shouldDisplayProductSearch;
        private bool _shouldDisplayProblemStatement;
        private bool _isSnackBarVisible;
        private bool _isFloatingBarVisible;
        private bool _isRecordAudio;
        private string _textToSend;
        private string _snackText;
        private Color _snackBarTextColor;
        private Color _snackBarBGColor;
        private Color _inputBarBackgroundColor;
        private bool _isImageVisible;
        private bool _isVideoProgressThreeDotsVisible;
        private string _sharedAssetUrl;
        private bool _shouldDisplay3Dots;
        private bool _shouldDisplayAttachment;
        private bool _isNoSessionTimeout;
        private bool _isVideoEnabled;
        private bool _isAudioEnabled;
        private string _productSearched;
        private bool _isTextValueSubmitted;
        private bool _isOverrideVal;
        private bool _isInChatPage;
        private string _ThreedotsText;
        private bool _isPrepopulated;
        private string _audioVideoImageName;
        /// <summary>
        /// Re-entry guard for OnAgentTransferAsync. A second tap while the first call is still
        /// awaiting returns at once instead of sending a second transfer request.
        /// </summary>
        bool IsAgentTransferClicked;
        private bool _isRestartButton;
        private bool _isInternetConnected;
        /// <summary>
        /// Periodic interval in ticks, taken as-is from the stored preference. The timer ticks once
        /// a second, so this amounts to seconds.
        /// </summary>
        int periodicIntervalValue = 0;
        /// <summary>
        /// First and final timeouts in seconds: the stored preference values are minutes and are
        /// multiplied by 60 in StartTimerToRun.
        /// </summary>
        int firstTimeoutValue = 0;
        int finalTimeoutValue = 0;
        private string _errorMessage;
        /// <summary>
        /// ShowScrollTap, LastMessageVisible and PendingMessageCount are updated by the appearing
        /// and disappearing handlers to track whether the user has scrolled away from the newest
        /// messages.
        /// </summary>
        public bool ShowScrollTap { get; set; }
        public bool LastMessageVisible { get; set; } = true;
        public int PendingMessageCount { get; set; } = 0;
        public bool PendingMessageCountVisible => PendingMessageCount > 0;
        /// <summary>
        /// When set, an agent-ended or declined call closes the open popup; otherwise
        /// CallHangupByAgent is raised instead, so the later return to chat does not report the end
        /// of the call again.
        /// </summary>
        public bool IsPoupShown { get; set; }
        /// <summary>
        /// Set when a call invitation carries a room or conference id. It is cleared when the
        /// agent's "ended" message arrives.
        /// </summary>
        public bool IsAgentInitiatedPopup { get; set; }
        public bool IsVideoConnectDisplay { get; set; }
        public bool IsGenericErrorShowing { get; set; }
        public bool IsFirstAgent { get; set; } = false;
        public string FirstAgentName { get; set; } = "";
        private bool _isErrorvisible;
        private CancellationTokenSource cancellationToken;
        /// <summary>
        /// Each of these command getters builds a new Command on every read, so bindings receive a
        /// fresh instance each time they query the property.
        /// </summary>
        public ICommand OnSendCommand => new Command(SendMessageToTwilio);
        public ICommand OnPowerButtonCommand => new Command(PowerButtonClicked);

        /// <summary>
        /// Messages held back while the user is scrolled away. OnMessageAppearing drains this queue
        /// into Messages once a message near the top comes into view.
        /// </summary>
        public Queue<ChatMessage> DelayedMessages { get; set; } = new Queue<ChatMessage>();
        public ICommand MessageAppearingCommand => new Command<ChatMessage>(OnMessageAppearing);
        public ICommand MessageDisappearingCommand => new Command<ChatMessage>(OnMessageDisappearing);
        public ICommand OnSendUserFormCommand => new Command<UserInfo>(async (UserInfo userinfo) => await SendUserInfoAync(userinfo));
        public ICommand OnStartOverCommand => new Command(async () => await OnStartOverAsync());
        public ICommand OnAgentTransferCommand => new Command(async () => await OnAgentTransferAsync());
        public List<ButtonImageInfo> ButtonImageInfo { get; set; }


        public INavigation Navigation { get; set; }
        public ICoveoService coveoService { get; set; }

        
        public bool ShouldDisplayEntryBox
        {
            get { return _shouldDisplayEntryBox; }
            set
            {
                SetProperty(ref _shouldDisplayEntryBox, value);
            }
        }

        public bool ShouldDisplayProductSearch
        {
            get { return _shouldDisplayProductSearch; }
            set
            {
                SetProperty(ref _shouldDisplayProductSearch, value);
            }
        }
        public bool ShouldDisplayProblemStatement
        {
            get { return _shouldDisplayProblemStatement; }
            set
            {
                SetProperty(ref _shouldDisplayProblemStatement, value);
            }
        }

        public bool IsSnackBarVisible
        {
            get { return _isSnackBarVisible; }
            set
            {
                SetProperty(ref _isSnackBarVisible, value);
            }
        }

        public bool IsFloatingBarVisible
        {
            get { return _isFloatingBarVisible; }
            set
            {
                SetProperty(ref _isFloatingBarVisible, value);
            }
        }
        
        public bool IsRecordAudio
        {
            get { return _isRecordAudio; }
            set
            {
                SetProperty(ref _isRecordAudio, value);
            }
        }
        public string TextToSend
        {
            get { return _textToSend; }
            set
            {
                SetProperty(ref _textToSend, value);
            }
        }

        /// <summary>
        /// Text shown in the snackbar. It is shared by the validation error, the call-progress
        /// notice and its blinking animation, so whichever sets it last wins.
        /// </summary>
        public string SnakcBarText
        {
            get { return _snackText; }
            set
            {
                SetProperty(ref _snackText, value);
            }
        }

        public Color SnackBarTextColor
        {
            get { return _snackBarTextColor; }
            set
            {
                SetProperty(ref _snackBarTextColor, value);
            }
        }
        public bool IsImageVisible
        {
            get { return _isImageVisible; }
            set
            {
                SetProperty(ref _isImageVisible, value);
            }
        }
        public bool IsVideoProgressThreeDotsVisible
        {
            get { return _isVideoProgressThreeDotsVisible; }
            set
            {
                SetProperty(ref _isVideoProgressThreeDotsVisible, value);
            }
        }

        public Color SnakcBarBGColor
        {
            get { return _snackBarBGColor; }
            set
            {
                SetProperty(ref _snackBarBGColor, value);
            }
        }

        public string SharedAssetUrl
        {
            get { return _sharedAssetUrl; }
            set
            {
                SetProperty(ref _sharedAssetUrl, value);
            }
        }

        public bool ShouldDisplay3Dots
        {
            get { return _shouldDisplay3Dots; }
            set
            {
                SetProperty(ref _shouldDisplay3Dots, value);
            }
        }

        public bool ShouldDisplayAttachment
        {
            get { return _shouldDisplayAttachment; }
            set
            {
                SetProperty(ref _shouldDisplayAttachment, value);
            }
        }

        /// <summary>
        /// Raised while a form is on screen. While it is set, OnMessageReceived does not restart
        /// the inactivity countdown. ClearSessionData lowers it again.
        /// </summary>
        public bool IsNoSessionTimeout
        {
            get { return _isNoSessionTimeout; }
            set
            {
                SetProperty(ref _isNoSessionTimeout, value);
            }
        }
        /// <summary>
        /// Newest-first list: every insertion in this class uses index 0, so index 0 is always the
        /// latest entry.
        /// </summary>
        public ObservableCollection<ChatMessage> Messages { get; set; } = new ObservableCollection<ChatMessage>();

        public bool IsVideoEnabled
        {
            get { return _isVideoEnabled; }
            set
            {
                SetProperty(ref _isVideoEnabled, value);
            }
        }

        public bool IsAudioEnabled {
            get { return _isAudioEnabled; }
            set
            {
                SetProperty(ref _isAudioEnabled, value);
            }
        }
        public string ProductSearched {
            get { return _productSearched; }
            set
            {
                SetProperty(ref _productSearched, value);
            }
        }

        public Color InputBarBackgroundColor
        {
            get { return _inputBarBackgroundColor; }
            set
            {
                SetProperty(ref _inputBarBackgroundColor, value);
            }
        }

        /// <summary>
        /// Cleared each time a message with a custom text box arrives and set when the user sends
        /// text. OnAgentTransferAsync checks it before allowing a transfer while a product search
        /// or problem prompt is shown.
        /// </summary>
        public bool IsTextValueSubmitted
        {
            get { return _isTextValueSubmitted; }
            set
            {
                SetProperty(ref _isTextValueSubmitted, value);
            }
        }

        /// <summary>
        /// Raised by an "OverrideSupplies" payload. When set, SendUserInfoAync fills the form's
        /// overrideVal with "Supplies".
        /// </summary>
        public bool IsOverrideVal
        {
            get { return _isOverrideVal; }
            set
            {
                SetProperty(ref _isOverrideVal, value);
            }
        }

        /// <summary>
        /// Tracks whether the chat page is on screen. The NavigateToChatFrom methods pop a page
        /// only when it is false.
        /// </summary>
        public bool IsInChatPage
        {
            get { return _isInChatPage; }
            set
            {
                SetProperty(ref _isInChatPage, value);
            }
        }

        public string ThreeDotsText
        {
            get { return _ThreedotsText; }
            set
            {
                SetProperty(ref _ThreedotsText, value);
            }
        }

        /// <summary>
        /// Set when a product search or problem statement prompt arrives with a pre-filled value in
        /// ProductSearched.
        /// </summary>
        public bool IsPrepopulated
        {
            get { return _isPrepopulated; }
            set
            {
                SetProperty(ref _isPrepopulated, value);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. It is not read anywhere in this class.
        /// </summary>
        public bool IsInInternetConnectivityPage { get; set; }

        public string AudioVideoImageName
        {
            get { return _audioVideoImageName; }
            set
            {
                SetProperty(ref _audioVideoImageName, value);
            }
        }
        public ITwilioTextChat TwilioTextChatService { get; set; }

        public string GreetingMessage { get; set; }
        public string GreetintMessageFrom { get; set; }
        /// <summary>
        /// Derived once in the constructor from the AudioOverVideo setting. When true, audio calls
        /// use the video service, and CurrentCallType says which channel is active.
        /// </summary>
        public bool AudioOverVideoEnabled { get; set; }
        bool shouldVideoProgressAnimate = true;
        bool shouldAudioVideoProgressAnimate = true;
        public bool IsAudioEnded { get; set; }
        public string EntitlementType { get; set; } = "H";
        /// <summary>
        /// Set only in InitiateConferenceCall when AudioOverVideoEnabled is on, and reset to None
        /// when a call is declined or ended by the agent.
        /// </summary>
        public ConferenceChannel CurrentCallType { get; set; }

        /// <summary>
        /// Raised with the live-agent form reply in SendUserInfoAync and with a picked model number
        /// in RaiseModelNoSelected.
        /// </summary>
        public event EventHandler LiveAgentStatusEvent;
        public ChatPageViewModel() : this( new DependencyServiceWrapper()) { }

        /// <summary>
        /// The configuration is resolved through the static DependencyService, while the other
        /// services come from the injected wrapper. Analytics calls run before the try block, so
        /// only failures after them are caught. A caught failure is tracked and shown as an alert
        /// without being awaited.
        /// </summary>
        public ChatPageViewModel(IDependencyService dependencyService)
        {
            var Configuration = DependencyService.Resolve<IConfigurationManager>();
            // Case-insensitive check: "true", "True" and "TRUE" all enable the mode, and any other
            // value disables it.
            AudioOverVideoEnabled = Configuration.AppConfig.AudioOverVideo.ToUpper().Equals("TRUE");
            _dependencyService = dependencyService;
            ThreeDotsText = "   ";
            IsPrepopulated = false;
            IsRecordAudio = true;
            analyticsService = _dependencyService.Get<IAnalyticsService>();
            analyticsService.PushFirebaseScreen("virtual_agent_chat_screen");
            analyticsService.PushFirebaseEvent("virtual_agent_chat_begins");
            try {
                TwilioTextChatService = _dependencyService.Resolve<ITwilioTextChat>();
                TwilioTextChatService.ConferenceUserUpdateEvent += TwilioTextChatService_ConferenceUserUpdateEvent;
                IsVideoEnabled = false;
                IsAudioEnabled = false;
                IsSnackBarVisible = false;
                ShouldDisplayEntryBox = false;
                // ShouldDisplayEntryBox is false here, so the input bar starts with the grey
                // background.
                SetTextInputBGColor(ShouldDisplayEntryBox);
                ShouldDisplay3Dots = true;
                coveoService = new CoveoService(_dependencyService);
            } catch (Exception e) {
                Crashes.TrackError(e);
                UserDialogs.Instance.AlertAsync(e.Message, "Alert");
            }
        }

        /// <summary>
        /// Reacts to participant changes in a conference by disabling or restoring the call
        /// buttons.
        /// </summary>
        public void TwilioTextChatService_ConferenceUserUpdateEvent(object sender, EventArgs e)
        {

            var args = e as ConferenceUserEventArgs;

            if (args != null)
            {
                // More than two participants (for example the user plus two agents) disables both
                // call buttons. Two or fewer restores them from the last form reply.
                if (args.UserCount > 2)
                {
                    IsAudioEnabled = false;
                    IsVideoEnabled = false;
                    Analytics.TrackEvent("Agents are in conference.", new Dictionary<string, string> { { "ChannleId: ", TwilioTextChatService.GetChannelSid() } });
                }
                else
                {
                    // With no form reply stored yet, the buttons keep their current state. A
                    // missing EnableVideo or EnableAudio value converts to false.
                    if (UserInfoResult != null)
                    {
                        IsVideoEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableVideo);
                        IsAudioEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableAudio);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the call buttons first, then shows or hides the in-progress bar and snackbar
        /// to match any call that continued while the page was hidden.
        /// </summary>
        public void OnAppearing()
        {
            SetAudioVideoCapabilitiesInCallProgress();
            IsInChatPage = true;
            // In this mode both call types run through the video service, so its in-progress flag
            // is paired with CurrentCallType to choose the video or the audio banner. Outside this
            // mode each service's own flag is checked, video first.
            if (AudioOverVideoEnabled)
            {
                if (CurrentCallType == ConferenceChannel.Video &&
                    _dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    DisplayVideoIsInProgress();
                }
                else if (CurrentCallType == ConferenceChannel.Audio &&
                    _dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    DisplayAudioIsInProgress();
                }
                else if (!IsInModelSelection)
                {
                    HideAudioVideoIsInProgress();
                }
            }
            else
            {
                if (_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    DisplayVideoIsInProgress();
                }
                else if (_dependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress)
                {
                    DisplayAudioIsInProgress();
                }
                else if (!IsInModelSelection)
                {
                    HideAudioVideoIsInProgress();
                }
            }
        }


        public void OnDisappearing()
        {
            IsInChatPage = false;
        }

        //This method is used to trigger Start Chat
        public async Task SendInitialMessage()
        {
            try
            {

                // Clears the timestamp on every earlier entry whose User is "Me", so among those
                // entries only the newest inserted one keeps a time. SendMessage repeats the same
                // step.
                foreach (ChatMessage chatMessage in Messages)
                {
                    if (chatMessage.User == "Me")
                    {
                        chatMessage.ReceivedTime = null;
                    }
                }

                // On the first call the chat client is created with a TwilioChatMessage wrapping
                // this view model, and a loading dialog is shown while it connects.
                if (!TwilioTextChatService.IsSessionInitialized)
                {
                    IsSnackBarVisible = false;
                    App.Dialogs?.ShowLoading(AppResources.InitializingSession, MaskType.Black);
                    await TwilioTextChatService.CreateClient(App.Container.Resolve<ITwilioChatSvc>(), new TwilioChatMessage(this));
                }
                else if (TwilioTextChatService.IsSessionInitialized && !string.IsNullOrEmpty(App.FirstMessage))
                {
                    // On a later call with a pending first message, the message is shown locally
                    // before it is sent.
                    Messages.Insert(0, new ChatMessage { Text = App.FirstMessage, User = App.User, ChatPageViewModel = this, ReceivedTime = DateTime.Now, Execute = async (url) => await OnNavigateToInAppBrowser(url) });
                    await TwilioTextChatService.SendMessage(App.FirstMessage, false, true);
                    // Cleared after sending so that a later call does not post the same first
                    // message again.
                    App.FirstMessage = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Video variant of the in-progress display; DisplayAudioIsInProgress passes false to both
        /// steps for the audio variant.
        /// </summary>
        public void DisplayVideoIsInProgress()
        {
            DisplayFloatingBar();
            DisplayAudioVideoProgressSnackbar();
        }

        public void DisplayAudioIsInProgress()
        {
            DisplayFloatingBar(false);
            DisplayAudioVideoProgressSnackbar(false);
        }

        /// <summary>
        /// Recomputes the call buttons as well, because ending the banner usually means a call has
        /// ended and the buttons must return to the form-reply values.
        /// </summary>
        public void HideAudioVideoIsInProgress()
        {
            SetAudioVideoCapabilitiesInCallProgress();
            HideFloatingBar();
            HideLiveVideoProgress();
        }

        /// <summary>
        /// Chooses the floating button icon. With AudioOverVideoEnabled, a video request still
        /// shows "AudioInProgress" unless CurrentCallType is Video. For example, shouldShowVideo
        /// true with CurrentCallType Audio gives "AudioInProgress".
        /// </summary>
        public void DisplayFloatingBar(bool shouldShowVideo = true)
        {
            IsFloatingBarVisible = true;
            if (AudioOverVideoEnabled)
            {
                AudioVideoImageName = shouldShowVideo && CurrentCallType == ConferenceChannel.Video ? "Fab_Video" : "AudioInProgress";
            }
            else
            {
                AudioVideoImageName = shouldShowVideo ? "Fab_Video" : "AudioInProgress";
            }
        }

        /// <summary>
        /// Shows the green-on-white call-progress snackbar and starts a one-second blink timer. The
        /// previous timer is stopped before the field is replaced, so two timers do not alternate
        /// the text at once. counter is set to 1 so the tick handler keeps animating until
        /// something resets counter to 0.
        /// </summary>
        public void DisplayAudioVideoProgressSnackbar(bool shouldShowVideo = true)
        {
            IsSnackBarVisible = true;
            if (shouldShowVideo)
            {
                SnakcBarText = AppResources.VideoCallProgressWithDot;
            }
            else
            {
                SnakcBarText = AppResources.AudioCallProgressWithDot;
            }
            SnakcBarBGColor = Color.FromHex("ffffff");
            SnackBarTextColor = Color.FromHex("29880F");
            IsImageVisible = false;
            IsVideoProgressThreeDotsVisible = true;
            counter = 1;
            if (audioVideoProgressTimer != null)
            {
                audioVideoProgressTimer.Stop();
            }
            audioVideoProgressTimer = new Timer();
            audioVideoProgressTimer.Elapsed += (sender, e) =>
            {
                DisplayTimer(sender, e, shouldShowVideo);
            };
            audioVideoProgressTimer.Interval = 1000;
            audioVideoProgressTimer.Start();
        }

        /// <summary>
        /// Runs on each tick of audioVideoProgressTimer. While counter is non-zero, it alternates
        /// on the main thread between the progress text with "..." replaced by three spaces and the
        /// full text, which makes the dots blink. When counter is 0, the timer stops and the
        /// snackbar is hidden.
        /// </summary>
        public void DisplayTimer(object sender, EventArgs e, bool shouldShowVideo)
        {
            if (counter == 0)
            {
                audioVideoProgressTimer.Stop();
                SnakcBarText = string.Empty;
                SnakcBarText = counter.ToString();
                IsSnackBarVisible = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (shouldAudioVideoProgressAnimate)
                    {
                        string strSnackText = shouldShowVideo ? AppResources.VideoCallProgressWithDot.Replace("...", "   ") : AppResources.AudioCallProgressWithDot.Replace("...", "   ");
                        SnakcBarText = strSnackText;
                    }
                    else
                    {
                        string strSnackText = shouldShowVideo ? AppResources.VideoCallProgressWithDot : AppResources.AudioCallProgressWithDot;
                        SnakcBarText = strSnackText;
                    }
                    shouldAudioVideoProgressAnimate = !shouldAudioVideoProgressAnimate;
                });
            }
        }

        /// <summary>
        /// Used only when AudioOverVideoEnabled is off. In the other mode the audio invitation goes
        /// through InitiateConferenceCall.
        /// </summary>
        public void InitiateAudioConf(string agentname, string audioConfId)
        {
            if (!AudioOverVideoEnabled)
            {
                if (!string.IsNullOrEmpty(audioConfId))
                {
                    // A non-empty conference id means the agent started the call.
                    IsAgentInitiatedPopup = true;
                }

                PopupNavigation.Instance.PushAsync(new AudioPopup(agentname, audioConfId));
            }
        }

        /// <summary>
        /// Fills the wait-time placeholder and adds the result as a wait-time entry; nothing
        /// happens if either argument is null or empty.
        /// </summary>
        public void DisplayWaitTime(string localizedaverageAcceptanceTime, string localMessage)
        {
            if (!string.IsNullOrEmpty(localizedaverageAcceptanceTime) && !string.IsNullOrEmpty(localMessage))
            {
                // Both spaced and unspaced placeholder spellings are replaced. For example, "Wait
                // <wait_time><br/>" with "5 min" becomes "Wait 5 min".
                localMessage = localMessage.Replace("<br/>", "");
                localMessage = localMessage.Replace("<wait_time>", localizedaverageAcceptanceTime);
                localMessage = localMessage.Replace("< wait_time >", localizedaverageAcceptanceTime);
                UserMessageTemplate(localMessage);
            }
        }

        /// <summary>
        /// Same pattern for the queue position: "&lt;no_in_queue&gt;" is replaced and the result is
        /// added only when both arguments are non-empty.
        /// </summary>
        public void DisplayNoInQueue(string noInQueue, string localMessage)
        {
            if (!string.IsNullOrEmpty(noInQueue) && !string.IsNullOrEmpty(localMessage))
            {
                localMessage = localMessage.Replace("<no_in_queue>", noInQueue);
                UserMessageTemplate(localMessage);
            }
        }

        public void DisplayHOOMessage(string message)
        {
            UserMessageTemplate(message);
        }

        /// <summary>
        /// Closes the transfer popup, then asks the bot for an agent with the "nlp_agent transfer"
        /// text. While a product search or problem prompt is open, the request goes out only if the
        /// user has already submitted a value. Otherwise the matching prompt error is shown. The
        /// re-entry flag is cleared at the end, and the analytics event is pushed either way.
        /// </summary>
        async Task OnAgentTransferAsync()
        {
            if (IsAgentTransferClicked)
            {
                return;
            }
            IsAgentTransferClicked = true;
            await PopupNavigation.Instance.PopAsync(true);
            if (ShouldDisplayProductSearch || ShouldDisplayProblemStatement)
            {
                if (IsTextValueSubmitted)
                {
                    await TwilioTextChatService.SendMessage("nlp_agent transfer");
                }
                else
                {
                    SetErrorMesasageForPrompt(ShouldDisplayProductSearch);
                }
            }
            else
            {
                await TwilioTextChatService.SendMessage("nlp_agent transfer");
            }
            IsAgentTransferClicked = false;
            analyticsService.PushFirebaseEvent("virtual_agent_chat_ends");

        }

        /// <summary>
        /// Closes the popup and returns to the previous page. The iOS branch closes the text
        /// session explicitly here. IsRestartButton is raised before the page is popped.
        /// </summary>
        async Task OnStartOverAsync()
        {
            await PopupNavigation.Instance.PopAsync(true);
            if (Device.RuntimePlatform == Device.iOS)
            {
                _dependencyService.Resolve<ITwilioTextChat>().CloseSession();
            }
            IsRestartButton = true;
            await Navigation.PopAsync();
            analyticsService.PushFirebaseEvent("start_over");
        }

        /// <summary>
        /// Switches the snackbar to the red error style with the white text and error icon, showing
        /// or hiding it by the argument.
        /// </summary>
        public void UpdateValidationSnackBar(bool visble)
        {
            IsSnackBarVisible = visble;
            SnakcBarBGColor = Color.FromHex("D92231");
            SnackBarTextColor = Color.FromHex("ffffff");
            SnakcBarText = AppResources.SnackBarErrorMessage;
            IsImageVisible = true;
        }

        /// <summary>
        /// Posts the live-agent form and turns its reply into chat state.
        /// </summary>
        async Task SendUserInfoAync(object obj)
        {
            try
            {
                if (obj != null)
                {
                    var preChatData = (UserInfo)obj;
                    // The snackbar is preset to the error style without being shown. If the
                    // validation snackbar is already visible, submission is skipped.
                    SnakcBarBGColor = Color.FromHex("D92231");
                    SnackBarTextColor = Color.FromHex("ffffff");
                    IsImageVisible = true;
                    IsVideoProgressThreeDotsVisible = false;
                    SnakcBarText = AppResources.SnackBarErrorMessage;

                    if (!IsSnackBarVisible)
                    {
                        App.Dialogs.ShowLoading(AppResources.ConnectToLiveAgentLoaderMessage, MaskType.Black);
                        // The override value is "Supplies" only after an "OverrideSupplies"
                        // payload has set IsOverrideVal; otherwise it is empty.
                        preChatData.overrideVal = IsOverrideVal ? "Supplies" : string.Empty;
                        var results = await App.Container.Resolve<IUserInfo>().PostUserInfoToVirtualAgent(preChatData, string.Empty);
                        App.Dialogs.HideLoading();
                        var args = new LiveAgentStatusEventArgs { UserInfoRes = results };
                        // Listeners get the reply even when it is null or unsuccessful, before
                        // this method inspects it.
                        RaiseMessageReceivedEvent(args);

                        // A null reply or Success "false" shows the generic error and returns
                        // before the "send" analytics event. A Success value other than "true" or
                        // "false" skips all handling below.
                        if (results == null || results?.Success == "false")
                        {
                            Analytics.TrackEvent("LA Form submission error", new Dictionary<string, string> { { "PostUserInfoToVirtualAgent", results?.ToString() } });
                            DisplayGenericError();
                            return;
                        }
                        else
                        {
                            if (results.Success == "true")
                            {
                                // A successful reply stores itself as UserInfoResult, which
                                // enables the call buttons. It also switches the feedback channel
                                // to "LA", hides the menu dots and leaves model selection.
                                SetAudioVideoCapabilities(results);
                                Constants.FeedbackChannel = "LA";
                                ShouldDisplay3Dots = false;
                                IsInModelSelection = false;

                                if (results != null)
                                {
                                    if (results.UserInfoQueueId?.LocalizedMessage != null)
                                    {
                                        // Periodic prompts start only when the reply carries a
                                        // localized queue message.
                                        StartSendingMessageAtInterval();
                                        // Because Messages is newest-first, this finds the most
                                        // recent form entry.
                                        var formType = Messages.FirstOrDefault(x => {
                                            if (x?.AgentResponse?.MessageType == ResponseType.form)
                                            {
                                                return true;
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        });

                                        if(Messages.Count>0 && formType != null)
                                        {
                                            var responseData = formType.AgentResponse as DisplayFormResponse;
                                            responseData.MessageSequencePosition = MessageSequence.Message2;
                                            // A copy entry is inserted at the top. It shares the
                                            // same response object with the original, so the
                                            // sequence position change also applies to the
                                            // original entry.
                                            Messages.Insert(0, new ChatMessage { Text = responseData.ActionToResponse, AgentResponse = responseData, User = responseData.From, ChatPageViewModel = this, ReceivedTime = DateTime.Now });

                                        }                                    

                                        // Exactly one queue notice is shown, chosen in this order:
                                        // estimated wait time, then the plain localized message,
                                        // then the queue position.
                                        if (results?.UserInfoQueueId?.ShowEWT == true)
                                        {
                                            DisplayWaitTime(results?.UserInfoQueueId?.LocalizedAcceptanceTime, results?.UserInfoQueueId?.LocalizedMessage);
                                        }
                                        else if (results?.UserInfoQueueId?.ShowHV == true)
                                        {
                                            UserMessageTemplate(results?.UserInfoQueueId?.LocalizedMessage);
                                        }
                                        else if (results?.UserInfoQueueId?.ShowNoInQueue == true)
                                        {
                                            DisplayNoInQueue(results?.UserInfoQueueId?.NoInQueue, results?.UserInfoQueueId?.LocalizedMessage);
                                        }
                                    }
                                }

                                // Without a localized queue message, the out-of-hours message is
                                // shown instead when one is present.
                                if (results != null && results.UserInfoQueueId?.LocalizedMessage == null)
                                {
                                    if (results.UserInfoQueueId?.HOOMessage != null)
                                    {
                                        DisplayHOOMessage(results?.UserInfoQueueId?.HOOMessage);
                                    }
                                }
                            }
                        }
                    }
                }
                analyticsService.PushFirebaseEvent("send");
            }
            catch (Exception ex)
            {
                // The loader may still be showing if the post failed, so it is hidden before the
                // generic error appears.
                App.Dialogs.HideLoading();
                Crashes.TrackError(ex, new Dictionary<string, string> { { "SendUserInfoAync", "Failed to send LA escalation form details." } });
                System.Console.WriteLine(ex);
                DisplayGenericError();
            }
        }

        /// <summary>
        /// Sends the entry text unless it is null, empty or whitespace only.
        /// </summary>
        void SendMessageToTwilio()
        {
            if (!string.IsNullOrEmpty(TextToSend) && !string.IsNullOrWhiteSpace(TextToSend))
            {
                SendMessage(TextToSend);
                TextToSend = string.Empty;
                // Change is raised explicitly after the clear, and the submitted flag unlocks
                // agent transfer for an open prompt.
                OnPropertyChanged("TextToSend");
                IsTextValueSubmitted = true;
            }
        }

        /// <summary>
        /// Last live-agent form reply. The capability refreshes read it, and ClearSessionData
        /// resets it to null, which turns both buttons off.
        /// </summary>
        UserInfoRes UserInfoResult { get; set; }
        void SetAudioVideoCapabilities(UserInfoRes userInfoResult = null)
        {
            UserInfoResult = userInfoResult;
            if (userInfoResult != null)
            {
                IsVideoEnabled = Convert.ToBoolean(userInfoResult?.UserInfoQueueId?.EnableVideo);
                IsAudioEnabled = Convert.ToBoolean(userInfoResult?.UserInfoQueueId?.EnableAudio);
            }
        }

        /// <summary>
        /// Sets the audio and video buttons to reflect any call in progress, falling back to the
        /// form reply when no call is running.
        /// </summary>
        void SetAudioVideoCapabilitiesInCallProgress()
        {
            if (AudioOverVideoEnabled)
            {
                // In this mode, a running call enables only the button matching CurrentCallType.
                // If the type is None, the buttons are left unchanged.
                if (_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)//video in progress
                {
                    if (CurrentCallType == ConferenceChannel.Video)
                    {
                        IsVideoEnabled = true;
                        IsAudioEnabled = false;
                    }
                    else if (CurrentCallType == ConferenceChannel.Audio)
                    {
                        IsVideoEnabled = false;
                        IsAudioEnabled = true;
                    }
                }
                else if (!_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    IsAudioEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableAudio);
                    IsVideoEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableVideo);
                }
            }
            else
            {
                // Separate services: the audio service is checked before the video service, and
                // the form-reply fallback applies only when neither reports a call.
                if (_dependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress)//Audio in progress
                {
                    IsVideoEnabled = false;
                    IsAudioEnabled = true;
                }
                else if (_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    IsVideoEnabled = true;
                    IsAudioEnabled = false;
                }
                else if (!_dependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress
                    && !_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress)
                {
                    IsAudioEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableAudio);
                    IsVideoEnabled = Convert.ToBoolean(UserInfoResult?.UserInfoQueueId?.EnableVideo);
                }
            }
        }

        /// <summary>
        /// Passes the agent name to the audio service, then starts the conference.
        /// NaviagteToAudioPage is given as the callback that opens the call page.
        /// </summary>
        public async Task InitiateAudioCall(string agentname, string confId)
        {
            _dependencyService.Resolve<ITwilioAudioCall>().AgentName = agentname;
            _dependencyService.Resolve<ITwilioAudioCall>().StartAudioConference(NaviagteToAudioPage, confId);
        }

        public bool IsRestartButton
        {
            get { return _isRestartButton; }
            set
            {
                SetProperty(ref _isRestartButton, value);
            }
        }
        /// <summary>
        /// Marks a call ended or declined by the agent while no popup was open. The
        /// NavigateToChatFrom methods then skip sending their own "ended" message and clear the
        /// flag.
        /// </summary>
        bool CallHangupByAgent { get; set; }

        public bool IsInternetConnected
        {
            get { return _isInternetConnected; }
            set
            {
                SetProperty(ref _isInternetConnected, value);
            }
        }

        /// <summary>
        /// Same steps as OnStartOverAsync, except that the text chat service is resolved through
        /// the static DependencyService.
        /// </summary>
        private async Task OnStartOver(object obj)
        {
            await PopupNavigation.Instance.PopAsync(true);
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Resolve<ITwilioTextChat>().CloseSession();
            }
            IsRestartButton = true;
            await Navigation.PopAsync();
            analyticsService.PushFirebaseEvent("start_over");
        }

        /// <summary>
        /// Same flow as OnAgentTransferAsync, but without the IsAgentTransferClicked re-entry
        /// guard.
        /// </summary>
        private async Task OnAgentTransfer(object obj)
        {
            await PopupNavigation.Instance.PopAsync(true);
            if (ShouldDisplayProductSearch || ShouldDisplayProblemStatement)
            {
                if (IsTextValueSubmitted)
                {
                    await TwilioTextChatService.SendMessage("nlp_agent transfer");
                }
                else
                {
                    SetErrorMesasageForPrompt(ShouldDisplayProductSearch);
                }
            }
            else
            {
                await TwilioTextChatService.SendMessage("nlp_agent transfer");
            }
            analyticsService.PushFirebaseEvent("virtual_agent_chat_ends");
        }

        /// <summary>
        /// Opens the popup that offers agent transfer or start over.
        /// </summary>
        void PowerButtonClicked(object obj)
        {
            PopupNavigation.Instance.PushAsync(new AgentTransferPopup());
            analyticsService.PushFirebaseEvent("transfer_restart_popup");
        }

        //Event handler for Recived message
        public void OnMessageReceived(object sender, EventArgs e)
        {
            // Each incoming message restarts the inactivity countdown from zero. The restart is
            // skipped once the first timeout has fired or while a form suspends the timeout, so
            // the final countdown keeps running through agent messages.
            if (!IsFirstTimeout && !IsNoSessionTimeout)
            {
                ResetTimer();
                StartTimerToRun();
            }
            analyticsService.PushFirebaseEvent("virtual_agent_responds");
            IsSnackBarVisible = false;
            var args = e as MessageReceivedEventArgs;

            if (args != null)
            {
                if (args?.Message?.CustomTextBox != null)
                {
                    // AutoPopulate chooses between the two prompts: with ShowTextboxName true,
                    // AutoPopulate true shows the product search and false shows the problem
                    // statement, so at most one of them is shown.
                    ShouldDisplayEntryBox = args.Message.CustomTextBox.ShowMessageboxName;
                    ShouldDisplayProductSearch = args.Message.CustomTextBox.AutoPopulate && args.Message.CustomTextBox.ShowTextboxName;
                    ShouldDisplayProblemStatement = !args.Message.CustomTextBox.AutoPopulate && args.Message.CustomTextBox.ShowTextboxName;
                    SetTextInputBGColor(ShouldDisplayEntryBox);
                    if (ShouldDisplayProductSearch == true || ShouldDisplayProblemStatement == true)
                    {
                        // Opening a prompt clears any earlier prompt error and pre-fills its value
                        // from the message.
                        ResetErrorMessage();
                        ProductSearched = args.Message.CustomTextBox.TextBoxValue;
                        IsPrepopulated = true;
                    }
                    IsTextValueSubmitted = false;
                }

                if (args?.Message.Payload?.Type == "form")
                {
                    ShouldDisplay3Dots = false;
                    // A form message also stops the inactivity countdown and hides the menu dots.
                    StopRunningTimer();//while form is displaying timeout should not be working.
                    IsNoSessionTimeout = true;
                }

                if (args?.Message.Payload?.Type == "Hide3DotMenu")
                {
                    ShouldDisplay3Dots = false;
                }
                if (args?.Message?.Payload?.Type == "OverrideSupplies")
                {
                    IsOverrideVal = true;
                }

                if (args?.Message?.Payload?.Type == ResponseType.text_msg.ToString())
                {
                    // The agent's end-of-call label is read from the first action of the first
                    // row. A null payload or null Actions makes the comparison false through the
                    // null-conditional operators.
                    if (args?.Message?.Payload?.Actions?[0][0].ActionLabel == "Video ended"
                     || args?.Message?.Payload?.Actions?[0][0].ActionLabel == "Audio ended"
                             || args?.Message?.Payload?.Actions?[0][0].ActionLabel == "Audio/Video ended")
                    {
                        // This flag is cleared on the instance resolved from the container, and
                        // the video room name is emptied.
                        var viewModel = App.Container.Resolve<ChatPageViewModel>();
                        viewModel.IsAgentInitiatedPopup = false;
                        _dependencyService.Resolve<ITwilioVideoChat>().RoomName = string.Empty;
                        if (IsPoupShown)
                        {
                            CurrentCallType = ConferenceChannel.None;
                            PopupNavigation.Instance.PopAsync(true);
                        }
                        else
                        {
                            CallHangupByAgent = true;
                        }
                    }
                }
                else if (args?.Message?.Payload?.Type == ResponseType.videoDecline.ToString()
                    || (AudioOverVideoEnabled && args?.Message?.Payload?.Type == ResponseType.audioDecline.ToString()))//Agent sent video decline response
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HideAudioVideoIsInProgress();
                    });
                    DependencyService.Resolve<ITwilioVideoChat>().CloseSession();
                    CurrentCallType = ConferenceChannel.None;
                    if (IsPoupShown)
                    {
                        PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        CallHangupByAgent = true;
                        NavigateToChatFromVideoPage();
                    }
                }
                else if (args?.Message?.Payload?.Type == ResponseType.audioDecline.ToString())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HideAudioVideoIsInProgress();
                    });
                    DependencyService.Resolve<ITwilioAudioCall>().CloseSession();
                    if (IsPoupShown)
                    {
                        PopupNavigation.Instance.PopAsync(true);
                    }
                    if (Device.RuntimePlatform == Device.iOS)//Added this check as Xamarin, automatically navigates to chat page for android  
                    {
                        NavigateToChatFromAudioPage();
                    }
                }


            }
        }

        /// <summary>
        /// False gives the grey input background (#F3F3F8) and true gives white; callers pass
        /// ShouldDisplayEntryBox.
        /// </summary>
        private void SetTextInputBGColor(bool isHidden)
        {
            if (!isHidden)
            {
                InputBarBackgroundColor = Color.FromHex("#F3F3F8");
            }
            else
            {
                InputBarBackgroundColor = Color.FromHex("#FFFFFF");
            }
        }

        /// <summary>
        /// Returns the view model to its pre-session state: call flags and sessions, the message
        /// subscription, UI toggles, stored timeout settings and timers.
        /// </summary>
        public void ClearSessionData()
        {
            _dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress = false;
            _dependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress = false;
            _dependencyService.Resolve<ITwilioAudioCall>().CloseSession();
            _dependencyService.Resolve<ITwilioTextChat>().MessageReceivedEvent -= OnMessageReceived;
            HideAudioVideoIsInProgress();
            Constants.GuestName = AppResources.Guest;
            UserInfoResult = null;
            IsAudioEnabled = false;
            IsVideoEnabled = false;
            ShouldDisplayEntryBox = false;
            ShouldDisplay3Dots = true;
            ShouldDisplayAttachment = false;
            ShouldDisplayProductSearch = false;
            IsRestartButton = false;
            SetTextInputBGColor(ShouldDisplayEntryBox);
            Messages.Clear();
            ResetErrorMessage();
            IsNoSessionTimeout = false;
            IsOverrideVal = false;
            // Emptying the stored timeouts keeps StartTimerToRun and StartSendingMessageAtInterval
            // from starting until new values are saved.
            ResetTimeoutData();
            IsInModelSelection = false;
            Constants.FeedbackChannel = "VA";
            IsFirstAgent = false;
            FirstAgentName = "";
            StopRunningTimer();
            if (periodicIntervalTimer != null)
            {
                // Guarded because the periodic timer exists only after a successful live-agent
                // form.
                StopPeriodicTimer(periodicIntervalTimer);//For Periodic Message
            }
            IsTimeOut = false;
        }

        public async Task PostChannelIdCreation()
        {
            // Sends an empty value to the chat service's channel update call.
            await App.Container.Resolve<ITwilioChatSvc>()?.UpdatePostChannelIdCreation(string.Empty);
        }

        /// <summary>
        /// Adds the user's message locally, sends it, and stops the inactivity countdown; the next
        /// incoming message restarts it.
        /// </summary>
        public void SendMessage(string msg)
        {
            try
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    foreach (ChatMessage chatMessage in Messages)
                    {
                        if (chatMessage.User == "Me")
                        {
                            chatMessage.ReceivedTime = null;
                        }
                    }
                    // An image path is attached only when Constants.IsImageView is set. The flag
                    // is cleared right after, so the following message carries no image.
                    Messages.Insert(0, new ChatMessage { Text = msg, User = App.User, ChatPageViewModel = this, ReceivedTime = DateTime.Now, SharedURLPath = Constants.IsImageView ? SharedAssetUrl : null, Execute = async (url) => await OnNavigateToInAppBrowser(url) });
                    Constants.IsImageView = false;
                    // The send is started without being awaited, so failures inside it are not
                    // caught by this try block.
                    TwilioTextChatService.SendMessage(msg);
                    StopRunningTimer();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
            }
        }

        /// <summary>
        /// Adds a local entry flagged DisplayWaitTime; null or empty text adds nothing.
        /// </summary>
        public void UserMessageTemplate(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            try
            {
                Messages.Insert(0, new ChatMessage { Text = msg, User = App.User, ChatPageViewModel = this, ReceivedTime = DateTime.Now, DisplayWaitTime = true });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
            }
        }

        private void OnMessageAppearing(ChatMessage message)
        {
            try
            {
                // Index 6 or below means a message near the newest end came into view. Held-back
                // messages are then flushed to the top and the scroll indicator and pending count
                // are reset.
                if (Messages.IndexOf(message) <= 6)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        while (DelayedMessages.Count > 0)
                        {
                            // Each dequeued message goes to index 0, so the last one queued ends
                            // up on top.
                            Messages.Insert(0, DelayedMessages.Dequeue());
                        }
                        ShowScrollTap = false;
                        LastMessageVisible = true;
                        PendingMessageCount = 0;
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
            }
        }

        private void OnMessageDisappearing(ChatMessage message)
        {
            try
            {
                // Index 6 or above leaving view means the user has scrolled away from the newest
                // messages. Index 6 meets both thresholds, so it can trigger either handler.
                if (Messages.IndexOf(message) >= 6)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowScrollTap = true;
                        LastMessageVisible = false;
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UserDialogs.Instance.AlertAsync(ex.Message, "Alert");
            }
        }

        //Navigate to InApp browser page
        public async Task OnNavigateToInAppBrowser(string url)
        {
            // Opens links from chat entries in an in-app browser pushed on the current navigation
            // stack.
            await Navigation.PushAsync(new InAppBrowserPage(url, Navigation));
        }

        //Navigate to chat page
        void NavigateToChatPage()
        {
            // Replaces the whole navigation root with a new chat page instead of pushing one.
            Application.Current.MainPage = new NavigationPage(new ChatPage());
        }

        public async Task RegisterCoveoArticleClick(ArticleListAction articleListAction)
        {
            // Fills in the language before reporting the click; a null action is still passed to
            // coveoService.
            if (articleListAction != null)
            {
                articleListAction.language = GetLanguageCode();
            }

            await coveoService.SubmitArticleClick(articleListAction);
        }

        public async Task RegisterCoveoArticleView(ArticleListAction articleListAction)
        {
            // The argument must not be null, because its fields are read directly. The request
            // gets fixed content type, origin and outcome values, the device idiom as user agent
            // and an empty user name.
            var coveoViewRequest = new CoveoViewRequest()
            {
                Anonymous = articleListAction.Anonymous,
                contentIDKey = articleListAction.contentIDKey,
                contentIDValue = articleListAction.contentIDValue,
                contentType = "articles",
                language = GetLanguageCode(),
                location = articleListAction.documentUrl,
                originLevel1 = "VACE article search",
                originLevel2 = "Support articles",
                outcome = "0",
                referrer = "https://www.Obrefen.com",
                title = articleListAction.documentTitle,
                userAgent = Device.Idiom.ToString(),
                username = string.Empty
            };

            await coveoService.SubmitArticleView(coveoViewRequest);
        }

        public async Task NavigateToChatFromVideoPage()
        {

            // Runs only when returning from the call page. After the pop, "Audio/Video ended" is
            // sent only if no call is still in progress and the agent did not already end it.
            if (!IsInChatPage)
            {
                await Navigation.PopAsync();
                if (IsNoVideoOrAudioIsInprogress())
                {
                    if (!CallHangupByAgent)
                    {
                        await TwilioTextChatService.SendMessage("Audio/Video ended");
                    }
                    CallHangupByAgent = false;
                }
            }

        }

        public async Task NavigateToChatFromAudioPage()
        {
            if (!IsInChatPage)
            {
                await Navigation.PopAsync();
                // The end message follows the call type in the combined mode, for example "Video
                // ended" when CurrentCallType is Video. Outside that mode it is "Audio ended". The
                // agent flag is cleared after the check either way.
                if (IsNoVideoOrAudioIsInprogress())
                {
                    if (!CallHangupByAgent)
                    {
                        if (AudioOverVideoEnabled)
                        {
                            if (CurrentCallType == ConferenceChannel.Audio)
                            {
                                await TwilioTextChatService.SendMessage("Audio ended");
                            }
                            else if (CurrentCallType == ConferenceChannel.Video)
                            {
                                await TwilioTextChatService.SendMessage("Video ended");
                            }
                        }
                        else
                        {
                            await TwilioTextChatService.SendMessage("Audio ended");
                        }
                    }
                    CallHangupByAgent = false;
                }
            }
        }

        bool IsNoVideoOrAudioIsInprogress()
        {
            // In the combined mode only the video service can hold a call, so only its flag is
            // checked.
            if (AudioOverVideoEnabled)
            {
                return !_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress;
            }
            else
            {
                return !_dependencyService.Resolve<ITwilioVideoChat>().IsVideoCallInprogress
                    && !_dependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress;
            }
        }

        public async Task NavigateToHome()
        {
            await Navigation.PopToRootAsync();
        }

        public void OpenImage(string path)
        {
            // The path is stored first. SendMessage attaches SharedAssetUrl when
            // Constants.IsImageView is set.
            SharedAssetUrl = path;
            Navigation.PushAsync(new PreviewImage());
        }

        public void InitiateConferenceCall(string agentname, string roomname, bool Audio = true)
        {
            // Audio defaults to true, so a call without the argument is recorded as Audio in the
            // combined mode; passing false records Video.
            if (AudioOverVideoEnabled)
            {
                CurrentCallType = Audio ? ConferenceChannel.Audio : ConferenceChannel.Video;
            }
            // A non-empty room name marks the invitation as agent-initiated before the popup
            // opens.
            if (!string.IsNullOrEmpty(roomname))
            {
                IsAgentInitiatedPopup = true;
            }
            PopupNavigation.Instance.PushAsync(new VideoPopupAlert(agentname, roomname));
        }

        public async Task InitiateCall(string agentname, string roomname)
        {
            // Resets the audio-ended flag, then asks the video service to start the room, opening
            // the video page through the callback once permission is granted.
            IsAudioEnded = false;
            DependencyService.Resolve<ITwilioVideoChat>().StartConferenceIfPermissionGranted(NaviagteToVideoPage, roomname);
        }

        void NaviagteToVideoPage()
        {
            Navigation.PushAsync(new VideoChatPage());
        }

        void NaviagteToAudioPage()
        {
            // In the combined mode audio calls use the video page, since both run through the
            // video service.
            if (AudioOverVideoEnabled)
            {
                Navigation.PushAsync(new VideoChatPage());
            }
            else
            {
                Navigation.PushAsync(new AudioCallPage());
            }
        }

        private void RaiseMessageReceivedEvent(LiveAgentStatusEventArgs args)
        {
            // Does nothing when no handler is attached.
            LiveAgentStatusEvent?.Invoke(this, args);
        }

        public void ExitChatPostFeedBack()
        {
            // The session data is cleared before the text session is closed and the page is
            // popped.
            ClearSessionData();
            DependencyService.Resolve<ITwilioTextChat>().CloseSession();
            IsRestartButton = true;
            Navigation.PopAsync();
        }
        /// <summary>
        /// Starts the periodic prompt timer when an interval is stored; a non-numeric value makes
        /// Convert.ToInt32 throw.
        /// </summary>
        void StartSendingMessageAtInterval()
        {
            if (!string.IsNullOrEmpty(GetPeriodicMessageInterval()))
            {
                periodicCounter = 0;
                periodicIntervalValue = Convert.ToInt32(GetPeriodicMessageInterval());
                // The timer is created once and reused, and it is started only if it is not
                // already running.
                if (periodicIntervalTimer == null)
                {
                    periodicIntervalTimer = new Timer();
                    periodicIntervalTimer.Elapsed += (sender, e) =>
                    {
                        HandlePeriodicTimerElapse(sender, e);
                    };
                    periodicIntervalTimer.Interval = 1000;
                }

                if (periodicIntervalTimer != null && periodicIntervalTimer.Enabled == false)
                {
                    periodicIntervalTimer.Start();
                }
            }
        }

        /// <summary>
        /// Starts the inactivity countdown only when both timeouts are stored. The minute values
        /// become seconds; for example, 2 and 3 become 120 and 180.
        /// </summary>
        void StartTimerToRun()
        {
            if (!string.IsNullOrEmpty(GetFirstTimeoutData()) && !string.IsNullOrEmpty(GetFinalTimeoutData()))
            {
                counter = 0;
                firstTimeoutValue = Convert.ToInt32(GetFirstTimeoutData()) * 60;
                finalTimeoutValue = Convert.ToInt32(GetFinalTimeoutData()) * 60;
                // Created once and reused by later calls; Start runs only if the timer is not
                // already enabled.
                if (timer == null)
                {
                    timer = new Timer();
                    timer.Elapsed += (sender, e) =>
                    {
                        HandleTimerElapse(sender, e);
                    };
                    timer.Interval = 1000;
                }

                if (timer != null && timer.Enabled == false)
                {
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Acts only on a running timer. It zeroes the count and clears the first-timeout flag, so
        /// the next start begins a fresh two-stage countdown.
        /// </summary>
        void StopRunningTimer()
        {
            if (timer != null && timer.Enabled == true)
            {
                timer.Stop();
                timer.Close();
                ResetTimer();
                IsFirstTimeout = false;
                System.Console.WriteLine("Timer stopped:");
            }
        }

        void ResetTimer()
        {
            counter = 0;
        }

        bool IsFirstTimeout { get; set; }
        public bool IsTimeOut { get; set; }

        /// <summary>
        /// Two-stage countdown on each one-second tick. With first 120 and final 180,
        /// "FirstTimeoutHit" is sent on the tick after counter passes 120, about 122 seconds in.
        /// The session then ends once counter passes 300, around 303 seconds. A tick that fires a
        /// stage does not increment counter.
        /// </summary>
        async Task HandleTimerElapse(object sender, EventArgs e)
        {
            if (counter > firstTimeoutValue && !IsFirstTimeout)
            {
                IsFirstTimeout = true;
                await TwilioTextChatService.SendMessage("FirstTimeoutHit");
                System.Console.WriteLine("======================Y I AM CALLED TWICE======================");
            }
            else if (IsFirstTimeout && counter > (firstTimeoutValue + finalTimeoutValue))
            {
                counter = 0;
                StopRunningTimer();
                await DisplaySessionTimeoutAlert();
            }

            else
            {
                counter++;
            }
        }

        async Task HandlePeriodicTimerElapse(object sender, EventArgs e)
        {
            // The comparison comes before the increment, so a value of 3 sends on the fourth tick.
            // Reset then zeroes the count so the next prompt follows after another four ticks.
            if (periodicCounter == periodicIntervalValue)
            {
                Reset(periodicIntervalTimer);
                await TwilioTextChatService.SendMessage("PeriodicMessageHit");
                System.Console.WriteLine("======================Periodic Message Sent======================");
            }
            else if (ShouldDisplayEntryBox)//When agent responds. Stop the periodic message
            {
                StopPeriodicTimer(periodicIntervalTimer);
            }
            else
            {
                periodicCounter++;
            }
        }

        /// <summary>
        /// Restarts the given timer and zeroes the periodic count, whichever timer is passed in.
        /// </summary>
        public void Reset(Timer timer)
        {
            timer.Stop();
            periodicCounter = 0;
            timer.Start();
        }

        /// <summary>
        /// Stops and closes the given timer and zeroes the periodic count.
        /// </summary>
        public void StopPeriodicTimer(Timer timer)
        {
            timer.Stop();
            timer.Close();
            periodicCounter = 0;
        }

        string GetFirstTimeoutData()
        {
            // Each setting is read from the Constants.UserLevelSettings preference store. An empty
            // default means the setting is absent, which keeps the matching timer from starting.
            return Preferences.Get("FirstTimeout", string.Empty, Constants.UserLevelSettings);
        }

        string GetFinalTimeoutData()
        {
            return Preferences.Get("FinalTimeout", string.Empty, Constants.UserLevelSettings);
        }

        string GetPeriodicMessageInterval()
        {
            return Preferences.Get("PeriodicMessageInterval", string.Empty, Constants.UserLevelSettings);
        }

        void ResetTimeoutData()
        {
            // Empties all three settings so later sessions start no timers until new values
            // arrive.
            Preferences.Set("FirstTimeout", string.Empty, Constants.UserLevelSettings);
            Preferences.Set("FinalTimeout", string.Empty, Constants.UserLevelSettings);
            Preferences.Set("PeriodicMessageInterval", string.Empty, Constants.UserLevelSettings);
        }

        async Task DisplaySessionTimeoutAlert()
        {
            // The alert is queued without being awaited. The second queued block replaces the root
            // with the login page and closes the text session right after.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await UserDialogs.Instance.AlertAsync(AppResources.SessionTimeoutDescription, AppResources.SessionTimeoutTitle);
            });
            IsRestartButton = true;
            IsFirstTimeout = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsTimeOut = true;
                Application.Current.MainPage = new NavigationPage(new LogInPage());
                DependencyService.Resolve<ITwilioTextChat>().CloseSession();
            });
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        public bool IsErrorvisible
        {
            get { return _isErrorvisible; }
            set
            {
                SetProperty(ref _isErrorvisible, value);
            }
        }

        public void SetErrorMesasageForPrompt(bool isProductEnabled = false)
        {
            IsErrorvisible = true;
            // Chooses the error text by prompt type: "not picked" for the product search, "not
            // submitted" for the problem statement.
            ErrorMessage = isProductEnabled ? AppResources.ProductNotPicked : AppResources.ValueNotSubmitted;
        }

        private void ResetErrorMessage()
        {
            IsErrorvisible = false;
            ErrorMessage = string.Empty;
        }

        public void DisplayVideoProgress()
        {
            DisplayFloatingBar();
        }

        public void HideFloatingBar()
        {
            IsFloatingBarVisible = false;
        }

        /// <summary>
        /// Older progress snackbar with a three-dot animation. It assigns a new timer to the same
        /// field the inactivity countdown uses, so StopRunningTimer and StartTimerToRun then act on
        /// this timer.
        /// </summary>
        public void DisplayVideoProgressSnackbar()
        {
            IsSnackBarVisible = true;
            SnakcBarText = AppResources.VideoCallProgressWithoutDot;
            SnakcBarBGColor = Color.FromHex("ffffff");
            SnackBarTextColor = Color.FromHex("29880F");
            IsImageVisible = false;
            IsVideoProgressThreeDotsVisible = true;
            counter = 1;
            timer = new Timer();
            timer.Elapsed += DisplayTimer;
            timer.Interval = 1000;
            timer.Start();
        }

        public void HideLiveVideoProgress()
        {
            // Zeroing the shared counter makes the next progress tick stop its timer and hide the
            // snackbar, and it also restarts any inactivity count from zero.
            counter = 0;
            IsImageVisible = false;
            IsSnackBarVisible = false;
            SnakcBarBGColor = Color.FromHex("ffffff");
            SnackBarTextColor = Color.FromHex("29880F");
            SnakcBarText = string.Empty;
        }

        /// <summary>
        /// Tick handler for DisplayVideoProgressSnackbar. Each tick appends a dot and wraps past
        /// three. Starting from the initial three spaces, the text cycles ".", "..", "...", then
        /// back to ".".
        /// </summary>
        public void DisplayTimer(object sender, EventArgs e)
        {
            if (counter == 0)
            {
                timer.Stop();
                SnakcBarText = string.Empty;
                SnakcBarText = counter.ToString();
                IsSnackBarVisible = false;
            }
            else
            {
                SnakcBarText = AppResources.VideoCallProgressWithoutDot;
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsVideoProgressThreeDotsVisible = true;
                    ThreeDotsText = ThreeDotsText + ".";
                    if (ThreeDotsText.Length > 3)
                    {
                        ThreeDotsText = ".";
                    }
                });
            }
        }

        public async Task DisplayGenericError()
        {
            // The flag stops a second generic alert from stacking while one is open, and it is
            // cleared when the user closes the alert.
            if (!IsGenericErrorShowing)
            {
                IsGenericErrorShowing = true;
                await UserDialogs.Instance.AlertAsync(AppResources.GenericErrorDescription, AppResources.GenericErrorAlertTitle, AppResources.OkButtonTitle);
                IsGenericErrorShowing = false;
            }
        }

        public async Task NavigateToNoInternetScreenAsync()
        {
            await Navigation.PushAsync(new InternetConnectivityPage());
        }

        public void CloseUserDialog()
        {
            // Cancels and disposes only a source that exists and is not yet cancelled. The field
            // keeps its reference afterwards.
            if (cancellationToken != null && !cancellationToken.IsCancellationRequested)
            {
                cancellationToken.Cancel();
                DisposeCancellationToken();
            }
        }

        private void DisposeCancellationToken()
        {
            if (cancellationToken != null)
            {
                cancellationToken.Dispose();
            }
        }

        public async Task NavigateToModelNo(string modelNo)
        {
            // Pushes the model search page unless it is already on top of the stack, so repeated
            // requests do not stack duplicates.
            if (Navigation?.NavigationStack?.Count > 0)
            {
                if (Navigation?.NavigationStack[Navigation.NavigationStack.Count - 1]?.GetType() !=
                    typeof(AutoSearchControl))
                {
                    await Navigation.PushAsync(new AutoSearchControl(modelNo));
                }
            }
        }

        public void RaiseModelNoSelected(string selectedModelNo)
        {
            // Passes the picked model number through LiveAgentStatusEvent. The event is invoked
            // directly, without the null check that RaiseMessageReceivedEvent uses.
            var eventArgs = new LiveAgentStatusEventArgs
            {
                ModelNoValue = selectedModelNo
            };
            LiveAgentStatusEvent.Invoke(this, eventArgs);
        }

        public void NavigateVideo()
        {
            // Starts the video or audio conference with an empty room or conference id, using the
            // same navigation callbacks as agent-started calls.
            DependencyService.Resolve<ITwilioVideoChat>().StartConferenceIfPermissionGranted(NaviagteToVideoPage, string.Empty);
        }

        public void NavigateAudio()
        {
            DependencyService.Resolve<ITwilioAudioCall>().StartAudioConference(NaviagteToAudioPage, string.Empty);
        }

        /// <summary>
        /// While set, OnAppearing does not hide the call-progress display. A successful form reply
        /// and ClearSessionData clear it.
        /// </summary>
        bool isInModelSelection;
        public bool IsInModelSelection
        {
            get { return isInModelSelection; }
            set
            {
                SetProperty(ref isInModelSelection, value);
            }
        }

        string GetLanguageCode()
        {
            // Maps the stored app language to a two-letter code. For example, "de-DE" gives "de".
            // An unknown value such as "nl-NL" makes TryGetValue output null, which falls back to
            // "en", as does a missing setting.
            if (Application.Current.Properties.ContainsKey("AppLanguage") && Application.Current.Properties["AppLanguage"] != null)
            {
                string languageCode = Application.Current.Properties["AppLanguage"].ToString();

                LanguageCode.TryGetValue(languageCode, out languageCode);

                if (string.IsNullOrEmpty(languageCode))
                {
                    languageCode = "en";
                }
             
                return languageCode;
            }
            return "en";
        }

        static Dictionary<string, string> LanguageCode = new Dictionary<string, string> {
            { "fr-FR", "fr"},
            { "de-DE", "de"},
            { "en-US", "en"},
            { "it-IT", "it"},
            { "es-ES", "es"},
            { "pt-PT", "pt"},
        };

        /// <summary>
        /// Call channel used in the combined audio-over-video mode. None means no call is active.
        /// </summary>
        public enum ConferenceChannel
        {
            None = 0,
            Audio = 1,
            Video = 2,
        }
    }
}
