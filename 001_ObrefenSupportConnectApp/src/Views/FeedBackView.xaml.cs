/*
 * A pop-up page that collects a one-to-five star rating. The constructor binds a
 * FeedBackSubmitViewModel, resolves the analytics service and greys out the submit button. Each
 * tap on a star image fills every star up to the tapped one, stores the rating on the view model,
 * logs it as an analytics event and then enables submit. The submit button therefore stays off
 * until the first star is tapped.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedBackView : PopupPage
    {
        /// <summary>
        /// Resolved once in the constructor and used by OnStarTapped to log every rating change.
        /// </summary>
        IAnalyticsService analyticsService;
        ChatPageViewModel chatpageViewModel;
        FeedbackRequest feedbackReq;
        public FeedBackView()
        {
            InitializeComponent();
            // OnStarTapped casts BindingContext back to this type, so replacing it with another
            // type makes that cast yield null.
            BindingContext = new FeedBackSubmitViewModel();
            analyticsService = DependencyService.Get<IAnalyticsService>();
            // Must run after InitializeComponent, because SubmitBtn is created from the XAML.
            DisableButton();
        }

        /// <summary>
        /// Shared tap handler for the five star images; the sender tells which star was hit.
        /// </summary>
        private void OnStarTapped(object sender, EventArgs e)
        {
            var feedback = BindingContext as FeedBackSubmitViewModel;

            if (sender is Image image)
            {
                // Stars are matched by their element Id. For example, tapping the third star fills
                // stars one to three, outlines four and five, sets RatingValue to 3 and sends "3"
                // as the rating event value.
                if (image.Id == starBlankOne.Id)
                {
                    starBlankOne.Source = "star_selected.png";
                    starBlankTwo.Source = "star_outline.png";
                    starBlankThree.Source = "star_outline.png";
                    starBlankFour.Source = "star_outline.png";
                    starBlankFive.Source = "star_outline.png";

                    feedback.RatingValue =1;
                    analyticsService.PushFirebaseEvent("thank_feedback_model", "rating", feedback.RatingValue.ToString());

                }
                if (image.Id == starBlankTwo.Id)
                {
                    starBlankOne.Source = "star_selected.png";
                    starBlankTwo.Source = "star_selected.png";
                    starBlankThree.Source = "star_outline.png";
                    starBlankFour.Source = "star_outline.png";
                    starBlankFive.Source = "star_outline.png";
                    feedback.RatingValue = 2;
                    analyticsService.PushFirebaseEvent("thank_feedback_model", "rating", feedback.RatingValue.ToString());
                }
                if (image.Id == starBlankThree.Id)
                {
                    starBlankOne.Source = "star_selected.png";
                    starBlankTwo.Source = "star_selected.png";
                    starBlankThree.Source = "star_selected.png";
                    starBlankFour.Source = "star_outline.png";
                    starBlankFive.Source = "star_outline.png";
                    feedback.RatingValue = 3;
                    analyticsService.PushFirebaseEvent("thank_feedback_model", "rating", feedback.RatingValue.ToString());
                }
                if (image.Id == starBlankFour.Id)
                {
                    starBlankOne.Source = "star_selected.png";
                    starBlankTwo.Source = "star_selected.png";
                    starBlankThree.Source = "star_selected.png";
                    starBlankFour.Source = "star_selected.png";
                    starBlankFive.Source = "star_outline.png";
                    feedback.RatingValue = 4;
                    analyticsService.PushFirebaseEvent("thank_feedback_model", "rating", feedback.RatingValue.ToString());
                }
                if (image.Id == starBlankFive.Id)
                {
                    starBlankOne.Source = "star_selected.png";
                    starBlankTwo.Source = "star_selected.png";
                    starBlankThree.Source = "star_selected.png";
                    starBlankFour.Source = "star_selected.png";
                    starBlankFive.Source = "star_selected.png";
                    feedback.RatingValue = 5;
                    analyticsService.PushFirebaseEvent("thank_feedback_model", "rating", feedback.RatingValue.ToString());
                }

            }

            // Runs after the star checks whatever image was tapped, so any tap unlocks submit and
            // later taps leave it enabled.
            SubmitBtn.IsEnabled = true;
            SubmitBtn.BackgroundColor = Color.FromHex("086700");


        }

        /// <summary>
        /// The silver background marks the disabled state; OnStarTapped replaces it with green when
        /// it enables the button.
        /// </summary>
        private void DisableButton()
        {
            SubmitBtn.IsEnabled = false;
            SubmitBtn.BackgroundColor = Color.Silver;
        }
    }
}
