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
        private List<ButtonImageInfo> ImageList;

        private ChatPageViewModel chatpageViewModel;
        CustomImageButton imgButton = new CustomImageButton();
        Label label = new Label();
        public TextWithImageViewCell()
        {
            InitializeComponent();
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
        }

        /// <summary>
        /// Each gallery bubble shows the images of its own message, not the latest gallery's.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Null when the context is not a ChatMessage or its response is not an image gallery,
            // and then the grid stays untouched.
            ImageList = ((BindingContext as ChatMessage)?.AgentResponse as Message.Response.ImageGalleryResponse)?.ButtonImageList;
            if (ImageList != null)
            {
                Set();
            }
        }

        /// <summary>
        /// Lays the images out two per row, so item n goes to column n % 2 and row n / 2. Five
        /// images fill rows 0 and 1 and put one in row 2, column 0.
        /// </summary>
        private void Set()
        {
            gridLayout.RowDefinitions.Add(new RowDefinition());

            var count = 0;

            for (var i = 0; i < ImageList.Count; i++)
            {
                // count runs ahead of i, so once it reaches the list size the remaining outer
                // passes place nothing.
                for (int k = 0; k < 2; k++)
                {
                    if (count >= ImageList.Count)
                        break;

                    var product = ImageList[count++];

                    var im = new Frame
                    {
                        BorderColor = Color.Green,
                        CornerRadius = 5,
                        BackgroundColor = Color.White,
                        Margin = 10
                    };

                    var s = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    // The download starts here on a pool thread. The image source reads its result
                    // only when the image is loaded.
                    var stream = Task.Run<System.IO.Stream>(async () =>
                    {
                        return await GetImage(product.URL);
                    });
                    if (stream != null)
                    {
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


                        // The caption repeats the label text that the button also carries for
                        // OnImageButtonClicked.
                        label = new Label()
                        {
                            Text = product.LabelTxt,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };

                        imgButton.Clicked += OnImageButtonClicked;
                        s.Children.Add(label);
                        s.Children.Add(imgButton);

                        im.Content = s;
                        var tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += OnTapped;
                        s.GestureRecognizers.Add(tapGestureRecognizer);


                        gridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                        gridLayout.Children.Add(im, k, i);
                    }
                }
            }
        }

        private void OnImageButtonClicked(object sender, EventArgs e)
        {
            
            // The button's Text is the label to send, and images without one do nothing.
            CustomImageButton sampleImageButton = (CustomImageButton)sender;
            if (sampleImageButton.Text != null)
            {
                // Shrinking and disabling the grid after sending means the gallery takes no
                // further picks.
                gridLayout.HeightRequest = 5;
                chatpageViewModel.SendMessage(sampleImageButton.Text);
                gridLayout.IsEnabled = false;
            }
        }
        private void OnTapped(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Fetches an image with a bearer token from ISecureTokenService. On any exception it
        /// reports the url and elapsed time to App Center and returns null.
        /// </summary>
        private async Task<System.IO.Stream> GetImage(string url)
        {
            var start = DateTime.Now;
            try
            {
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
                var end = DateTime.Now;
                var responseTime = end - start;
                var d = new Dictionary<string, string>
                {
                    { "Method", "GetImage" },
                    { "url", url },
                    { "ResponseTime", responseTime.ToString() }
                };
                Crashes.TrackError(ex, d);
            }
            return null;
        }
    }
}
