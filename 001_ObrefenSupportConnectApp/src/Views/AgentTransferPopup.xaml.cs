/*
 * Shows a popup with three chat actions. Restart and agent transfer are handed to commands on the
 * ChatPageViewModel bound to the parent NavigationPage's current page. Video call closes this
 * popup and pushes a VideoChatPage.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgentTransferPopup : PopupPage
    {
        public AgentTransferPopup()
        {
            InitializeComponent();
        }

        public void Restart_Clicked(object o, EventArgs e)
        {
            // The exact type comparison means a parent that is a NavigationPage subclass, or any
            // other parent, makes the click do nothing.
            if (Parent.GetType() == typeof(NavigationPage))
            {
                ((Parent as NavigationPage).CurrentPage.BindingContext as ChatPageViewModel).OnStartOverCommand.Execute(null);
            }
        }

        public void TransferAgentClicked(object o, EventArgs e)
        {
            if (Parent.GetType() == typeof(NavigationPage))
            {
                ((Parent as NavigationPage).CurrentPage.BindingContext as ChatPageViewModel).OnAgentTransferCommand.Execute(null);
            }
        }

        public void VideoCallClicked(object o, EventArgs e)
        {
            // PopAsync is not awaited, so the push below starts without waiting for the popup to
            // finish closing.
            PopupNavigation.Instance.PopAsync(true);

            Navigation.PushAsync(new VideoChatPage());
        }
    }
}
