/*
 * Shows a full-page preview of the chat's shared asset, using the ChatPageViewModel taken from the
 * app's Autofac container.
 */
using Autofac;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.ViewModels;


namespace Obrefen.Support.ConnectApp.Views
{
    public partial class PreviewImage : ContentPage
    {
        private ChatPageViewModel chatpageViewModel;

        public PreviewImage()
        {
            InitializeComponent();
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
            // This is a one-time assignment rather than a binding, so later changes to
            // SharedAssetUrl do not update the preview.
            sentImage.Source = chatpageViewModel.SharedAssetUrl;
        }
    }
}
