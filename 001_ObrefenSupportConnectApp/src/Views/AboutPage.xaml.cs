using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // The view model gets this page's Navigation, so Legal pushes its page from here.
            BindingContext = new AboutViewModel(Navigation);
        }
    }
}
