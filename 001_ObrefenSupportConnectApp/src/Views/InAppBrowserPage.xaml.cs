/*
 * Shows a URL inside the app and sends PDF links through an embedded web viewer. On iOS it uses
 * the custom webViewiOS control; on other platforms it uses the standard WebView. The back and
 * forward buttons move through the WebView's history, and back pops the page when there is no
 * history left. An optional callback stored at construction runs when Dismiss is called.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppBrowserPage : ContentPage
    {
        private Xamarin.Forms.INavigation inavigation;
        private System.Action Navigate { get; set; }
        public InAppBrowserPage(string url, Xamarin.Forms.INavigation navigation, System.Action action = null)
        {
            InitializeComponent();
            if (url.EndsWith(".pdf", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // The extension check ignores case, so "report.PDF" also matches, and the original
                // URL is appended after url= as it stands.
                url = "http://drive.google.com/viewerng/viewer?embedded=true&url=" + url;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                webViewiOS.Url = url;
            }
            else
            {
                webView.Source = new UrlWebViewSource
                {
                    Url = url
                };
            }
            this.Navigate = action;
            this.inavigation = navigation;
        }

        public void Dismiss()
        {
            // Does nothing when no action was given.
            Navigate?.Invoke();
        }

        private async void OnBackButtonClicked(object sender, System.EventArgs e)
        {
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private void OnForwardButtonClicked(object sender, System.EventArgs e)
        {
            if (webView.CanGoForward)
            {
                webView.GoForward();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.Green;
        }
    }
}
