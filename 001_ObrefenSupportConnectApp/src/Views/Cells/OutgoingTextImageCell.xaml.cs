/*
 * Builds a XAML-compiled list cell that, when constructed, also fetches the chat page view model
 * from the application's Autofac container.
 */
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    using Autofac;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Obrefen.Support.ConnectApp.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingTextImageCell : ViewCell
    {
        private ChatPageViewModel chatpageViewModel;

        public OutgoingTextImageCell()
        {
            this.InitializeComponent();
            // App.Container must already be built before any of these cells is created, or this
            // resolution fails.
            this.chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
        }
    }
}
