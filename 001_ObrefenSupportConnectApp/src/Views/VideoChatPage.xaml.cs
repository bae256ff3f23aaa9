/*
 * Code-behind for the live video chat page: the constructor loads the compiled XAML layout, then
 * reports this screen to analytics.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Interface;
using Autofac;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoChatPage : ContentPage
    {
        IAnalyticsService analyticsService;
        public VideoChatPage()
        {                       
            InitializeComponent();
            analyticsService = DependencyService.Get<IAnalyticsService>();
            // Runs on every construction, so each new instance of the page logs one screen view
            // under this fixed name.
            analyticsService.PushFirebaseScreen("live_video_chat_screen");
        }
    }
}
