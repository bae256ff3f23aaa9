/*
 * Shows a popup preview of the image at Constants.ImageViewPath. Cancelling just closes it.
 * Confirming passes that path to the chat view model from the container, closes the popup, sets
 * Constants.IsImageView and sends a fixed message.
 */
using System;


using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using Autofac;

using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    public partial class PreviewSelectedImage : PopupPage
    {
        ChatPageViewModel chatpageViewModel;
        public PreviewSelectedImage()
        {
            InitializeComponent();
            galleryImage.Source = (ImageSource)Constants.ImageViewPath;
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
        }

        public void CrossTapped(object o, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

        public void TickTapped(object o, EventArgs e)
        {
            chatpageViewModel.SharedAssetUrl = Constants.ImageViewPath;
            // PopAsync is not awaited, so the steps below run without waiting for the popup to
            // close.
            PopupNavigation.Instance.PopAsync(true);
            // Set before SendMessage runs, so that call sees the flag as true.
            Constants.IsImageView = true;
            chatpageViewModel.SendMessage("Click here to view image");
        }
    }
}
