using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views.Partials
{
    /// <summary>
    /// The chat page's input bar: the start-over button, the message box, the attachment button
    /// and the send button, each shown as the view model allows.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatInputBarView : ContentView
    {
        public ChatInputBarView()
        {
            InitializeComponent();
        }

        public void UnFocusEntry()
        {
            chatTextInput.Unfocus();
        }

        /// <summary>
        /// A picked photo is previewed before it is sent; PreviewSelectedImage reads its path from
        /// Constants.ImageViewPath.
        /// </summary>
        async void OnAttachmentTapped(object sender, EventArgs e)
        {
            var photo = await MediaPicker.PickPhotoAsync();
            if (photo != null)
            {
                Constants.ImageViewPath = photo.FullPath;
                await PopupNavigation.Instance.PushAsync(new PreviewSelectedImage());
            }
        }
    }
}
