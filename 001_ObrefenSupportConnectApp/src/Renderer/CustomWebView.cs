/*
 * Extends the Xamarin.Forms WebView with a bindable Url string whose default is null, so an unset
 * Url reads back as null.
 */
namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UrlProperty =
           BindableProperty.Create(
               "Url",
               typeof(string),
               typeof(CustomWebView),
               null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
    }
}
