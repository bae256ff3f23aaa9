/*
 * Builds a chat bubble that shows an image gallery as a two-column grid of labelled image buttons,
 * one per entry in the bound message's gallery response. When the binding context changes, the
 * image list is read and the grid is filled. Each image is downloaded with a bearer token taken
 * from the secure token service. Tapping a button sends its label text as a chat message through
 * the shared chat page view model and then disables the grid. Download failures are reported to
 * App Center Crashes, and the image comes back as null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Renderer;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextWithImageViewCell : ViewCell
    {
        /// <summary>
        /// Holds the gallery entries of the currently bound message. It is null when the message is
        /// not an image gallery response.
        /// </summary>
        private List<ButtonImageInfo> ImageList;

        private ChatPageViewModel chatpageViewModel;
        CustomImageButton imgButton = new CustomImageButton();
        Label label = new Label();
        public TextWithImageViewCell()
        {
            InitializeComponent();
            // The view model comes from the app's Autofac container, so button clicks go into that
            // resolved chat page view model.
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
        }

        /// <summary>
        /// Each gallery bubble shows the images of its own message, not the latest gallery's.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Both casts use 'as', so any other binding context or response type yields null and
            // no buttons are built.
            ImageList = ((BindingContext as ChatMessage)?.AgentResponse as Message.Response.ImageGalleryResponse)?.ButtonImageList;
            if (ImageList != null)
            {
                AddImageButtons();
            }
        }

        private void AddImageButtons()
        {
            gridLayout.RowDefinitions.Add(new RowDefinition());

            // Running index into ImageList, shared across both loops, so each entry is placed
            // exactly once.
            var count = 0;

            // The outer index is the grid row and the inner index the column, two per row. With 3
            // images, row 0 gets images 0 and 1, row 1 gets image 2, and the remaining row
            // iterations break at once.
            for (var i = 0; i < ImageList.Count; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    if (count >= ImageList.Count)
                        break;

                    var product = ImageList[count++];

                    var imageFrame = new Frame
                    {
                        BorderColor = Color.Green,
                        CornerRadius = 5,
                        BackgroundColor = Color.White,
                        Margin = 10
                    };

                    var imageStack = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    // The download starts on a background task. The image source's stream factory
                    // reads Result only when the image is loaded, and waits for the download at
                    // that point.
                    var stream = Task.Run<System.IO.Stream>(async () =>
                    {
                        return await GetImage(product.URL);
                    });
                    if (stream != null)
                    {
                        // The button's Text carries the entry's label, which the click handler
                        // sends as the message.
                        imgButton = new CustomImageButton()
                        {
                            Source = ImageSource.FromStream(() => stream.Result),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 100,
                            WidthRequest = 100,
                            BackgroundColor = Color.White,
                            Text= product.LabelTxt
                        };


                        label = new Label()
                        {
                            Text = product.LabelTxt,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };

                        imgButton.Clicked += OnImageButtonClicked;
                        imageStack.Children.Add(label);
                        imageStack.Children.Add(imgButton);

                        imageFrame.Content = imageStack;
                        var tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += OnTapped;
                        imageStack.GestureRecognizers.Add(tapGestureRecognizer);


                        gridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                        // Grid.Children.Add takes the column first and the row second, so k is the
                        // column and i is the row.
                        gridLayout.Children.Add(imageFrame, k, i);
                    }
                }
            }
        }

        private void OnImageButtonClicked(object sender, EventArgs e)
        {
            
            CustomImageButton tappedButton = (CustomImageButton)sender;
            // A button with no label text sends nothing and leaves the grid active.
            if (tappedButton.Text != null)
            {
                // Shrinking and disabling the grid after sending stops the same gallery from
                // sending again.
                gridLayout.HeightRequest = 5;
                chatpageViewModel.SendMessage(tappedButton.Text);
                gridLayout.IsEnabled = false;
            }
        }
        private void OnTapped(object sender, EventArgs e)
        {
        }
        private async Task<System.IO.Stream> GetImage(string url)
        {
            var start = DateTime.Now;
            try
            {
                // Each image request creates its own client and fetches a fresh access token.
                using (HttpClient httpClient = new HttpClient())
                {
                    var accessToken = await DependencyService.Resolve<ISecureTokenService>().GetAccessToken();
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    var response = await httpClient.GetAsync(url);
                    return await response.Content.ReadAsStreamAsync();
                }
            }
            catch (Exception ex)
            {
                // The elapsed time from the start of the request to the failure is attached to the
                // error report along with the URL.
                var end = DateTime.Now;
                var responseTime = end - start;
                var properties = new Dictionary<string, string>
                {
                    { "Method", "GetImage" },
                    { "url", url },
                    { "ResponseTime", responseTime.ToString() }
                };
                Crashes.TrackError(ex, properties);
            }
            // Reached only after an exception, so callers get null instead of a stream.
            return null;
        }
    }
}
