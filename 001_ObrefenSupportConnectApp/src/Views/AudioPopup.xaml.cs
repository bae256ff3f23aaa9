/*
 * Asks the user whether to accept an audio call, binding to the ChatPageViewModel resolved from
 * the app container. Accepting closes the popup and starts the call with the agent name and
 * conference id given at construction. Declining closes it and sends a decline message through the
 * text-chat service, but only when the view model marked the popup as agent-initiated. Appearing
 * and disappearing set and clear the view model's IsPoupShown flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Autofac;
using Obrefen.Support.ConnectApp.ViewModels;
using Rg.Plugins.Popup.Pages;
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AudioPopup : PopupPage
    {       private string AgentName { get; set; }

        private string AudioConfernceId { get; set; }

        private bool IsAgentInitiated { get; set; }

        public AudioPopup(string agentName, string audioConfernceId)
        {
            InitializeComponent();
            BindingContext = App.Container.Resolve<ChatPageViewModel>();
            AgentName = agentName;
            AudioConfernceId = audioConfernceId;
            // The flag is read once here, so later changes on the view model don't alter what
            // NoClicked does.
            IsAgentInitiated = App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup;
        }

        void YesClicked(object o,EventArgs e)
        {
            // PopAsync is not awaited, so the call starts while the popup may still be closing.
            PopupNavigation.Instance.PopAsync(true);
            App.Container.Resolve<ChatPageViewModel>().InitiateAudioCall(AgentName, AudioConfernceId);
        }

        void NoClicked(object o,EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
            if (IsAgentInitiated)
            {
                string message = Obrefen.Support.ConnectApp.Message.TwilioChatMessage.GetMessageWhenAudioVideoDecline(true);
                DependencyService.Resolve<Obrefen.Support.ConnectApp.Interface.ITwilioTextChat>().SendMessage(message, false, false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Container.Resolve<ChatPageViewModel>().IsPoupShown = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Container.Resolve<ChatPageViewModel>().IsPoupShown = false;
        }

        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }
    }
}
