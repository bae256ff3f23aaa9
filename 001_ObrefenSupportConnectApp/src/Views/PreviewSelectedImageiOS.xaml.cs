/*
 * Popup page that previews the image at Constants.ImageViewPath; the tick hands that path to the
 * resolved ChatPageViewModel and sends a chat message, while the cross just closes.
 */
using System;
using Autofac;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewSelectedImageiOS : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ChatPageViewModel chatpageViewModel;
        public PreviewSelectedImageiOS()
        {
            InitializeComponent();
            galleryImage.Source = Constants.ImageViewPath;
            // Resolved once here, so TickTapped uses this instance.
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
        }

        public void CrossTapped(object o, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

        public void TickTapped(object o, EventArgs e)
        {
            chatpageViewModel.SharedAssetUrl = Constants.ImageViewPath;
            // PopAsync is not awaited, so the following steps run while the popup closes.
            PopupNavigation.Instance.PopAsync(true);
            Constants.IsImageView = true;
            // SharedAssetUrl and IsImageView are both set before this send.
            chatpageViewModel.SendMessage("Click here to view image");
        }
    }
}
