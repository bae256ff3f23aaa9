/*
 * A confirmation popup before a video call with the given agent and room. The heading and note
 * text depend on whether the chat view model resolved from the app container says the popup was
 * agent-initiated. Confirming closes the popup, clears the video service's message-received flag
 * and asks the view model to start the call. The popup also sets and clears the view model's
 * popup-shown flag as it appears and disappears.
 */
using System;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.ViewModels;
using Autofac;
using Obrefen.Support.ConnectApp.Interface;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPopupAlert : PopupPage
    {
        private string AgentName { get;set; }
        private string RoomName { get; set; }

        private bool IsAgentInitiated { get; set; }
        public VideoPopupAlert(string agentName, string roomName)
        {
            InitializeComponent();
            BindingContext = App.Container.Resolve<ChatPageViewModel>();
            AgentName = agentName;
            RoomName = roomName;
            // Taps on the background do not close the popup, so it can only be left through its
            // own handlers.
            base.CloseWhenBackgroundIsClicked = false;
            // The flag is read once at construction, so changing it later does not update the text
            // already chosen.
            IsAgentInitiated = App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup;
            if (IsAgentInitiated)
            {
                PopupHeading.Text = AppResources.VideoCallPopupHeadingAgent;
                PopupText.Text = AppResources.VideoCallPopupNoteAgent;
            }
            else
            {
                PopupHeading.Text = AppResources.VideoCallPopupHeadingCustomer;
                PopupText.Text = AppResources.VideoCallPopupNoteCustomer;
            }
            
        }
        void YesClicked(object o, EventArgs e)
        {
            // The close is started but not awaited, so the flag reset and call start run while the
            // popup is still closing.
            PopupNavigation.Instance.PopAsync(true);
            DependencyService.Resolve<ITwilioVideoChat>().IsMessageReceived = false;
            App.Container.Resolve<ChatPageViewModel>().InitiateCall(AgentName, RoomName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set here and cleared in OnDisappearing, so the flag follows whether this popup is on
            // screen.
            App.Container.Resolve<ChatPageViewModel>().IsPoupShown = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Container.Resolve<ChatPageViewModel>().IsPoupShown = false;
        }
        protected override bool OnBackButtonPressed()
        {            
                // Returning true consumes the hardware back press, so the popup stays open.
                return true;           
        }
    }    
}
