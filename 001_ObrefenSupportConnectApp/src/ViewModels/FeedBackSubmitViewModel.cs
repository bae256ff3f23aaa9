/*
 * Collects a star rating and a free-text comment after a live chat, then ends the chat session on
 * the shared ChatPageViewModel. Submitting closes the popup and builds a FeedbackRequest from
 * shared constants, breadcrumb data from the resolved ITwilioChatSvc, and device details. It then
 * posts the request through UserFeedbackService, exits the chat and logs two analytics events; any
 * exception shows a generic error instead. Skipping closes the popup, logs the same two events and
 * exits the chat without posting. The parameterless constructor also records the thank-you
 * analytics screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services;

using Autofac;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class FeedBackSubmitViewModel : BaseViewModel
    {
        #region Variables/ViewModels
        private readonly IDependencyService _dependencyService;
        #endregion
        #region Public Properties
        private IAnalyticsService analyticsService = null;
        string editorText;
        public string EditorText
        {
            get => editorText;
            set => SetProperty(ref editorText, value);
        }
        int ratingValue;
        public int RatingValue
        {
            get => ratingValue;
            set => SetProperty(ref ratingValue, value);
        }

        FeedbackRequest feedbackReq;

        #endregion

        #region ICommand

        /// <summary>
        /// The getter creates a new Command on every read. The async lambda awaits the submit task,
        /// so the work runs after the binding's call returns.
        /// </summary>
        public ICommand SubmitClicked => new Command(async () =>
         {
             await OnSubmitCommand();
         });
        public ICommand SkipClicked => new Command(async () =>
         {
             await OnSkipCommand();
         });

        #endregion

        #region Images

        /// <summary>
        /// All five star images return the same outline file name; string.Format with no
        /// placeholders returns the text unchanged.
        /// </summary>
        public string StarOneImage { get { return string.Format("star_outline.png"); } }
        public string StarTwoImage { get { return string.Format("star_outline.png"); } }
        public string StarThreeImage { get { return string.Format("star_outline.png"); } }
        public string StarFourImage { get { return string.Format("star_outline.png"); } }
        public string StarFiveImage { get { return string.Format("star_outline.png"); } }


        #endregion

        #region Constructors

        /// <summary>
        /// The injecting constructor runs first with a new DependencyServiceWrapper. The analytics
        /// service is then taken from Xamarin.Forms DependencyService directly, not from the
        /// wrapper.
        /// </summary>
        public FeedBackSubmitViewModel() : this(new DependencyServiceWrapper())
        {
            analyticsService = DependencyService.Get<IAnalyticsService>();
            analyticsService.PushFirebaseScreen("thank_you_screen");
        }

        public FeedBackSubmitViewModel(IDependencyService dependencyService)
        {
            // Save injected service(s)
            _dependencyService = dependencyService;
        }

        #endregion

        #region Task

        public async Task OnSubmitCommand()
        {
            // The popup is popped before the request is built or posted, so it closes even if
            // posting later fails.
            await PopupNavigation.Instance.PopAsync();
            var breadCrumbData = App.Container.Resolve<ITwilioChatSvc>().GetBreadCrumbData();
            // FeedbackChannel is a shared static that other screens set, for example "VA" from the
            // home screen. FeedbackDateTime carries only the month name and day, such as "March
            // 05", with no year or time.
            feedbackReq = new FeedbackRequest
            {
                SessionId = Constants.ChannelId,
                CustomerRating = RatingValue,
                FeedbackComment = editorText,
                FeedbackChannel = Constants.FeedbackChannel,
                Device = Device.Idiom.ToString(),
                Email = breadCrumbData.Email,
                FeedbackDateTime = DateTime.Now.ToString("MMMM dd"),
                UserName = breadCrumbData.UserName,
                FirstName = breadCrumbData.FirstName,
                LastName = breadCrumbData.LastName,
                Platform = Device.RuntimePlatform,
                Manufacturer = DeviceInfo.Manufacturer,
                BrowserName = string.Empty,
                TaskQueueSid = Constants.AWTTaskQueueSid
                
            };

            try
            {
                UserFeedbackService userFeedbackService = new UserFeedbackService();
                await userFeedbackService.PostUserFeedback(feedbackReq, string.Empty);

                // These three calls run only if posting did not throw. On failure the catch shows
                // the generic error and neither exits the chat nor logs the events.
                App.Container.Resolve<ChatPageViewModel>().ExitChatPostFeedBack();
                analyticsService.PushFirebaseEvent("thank_feedback_model");
                analyticsService.PushFirebaseEvent("live_agent_chat_ends");
            }
            catch (Exception ex)
            {
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }


        }
        public async Task OnSkipCommand()
        {
            // Skip logs the events before exiting the chat, while submit exits first and logs
            // afterwards.
            await PopupNavigation.Instance.PopAsync();
            analyticsService.PushFirebaseEvent("thank_feedback_model");
            analyticsService.PushFirebaseEvent("live_agent_chat_ends");
            App.Container.Resolve<ChatPageViewModel>().ExitChatPostFeedBack();
        }

        #endregion
    }
}
