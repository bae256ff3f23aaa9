/*
 * Xamarin.Forms content page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutDetailsPage : ContentPage
    {
        public AboutDetailsPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
