/*
 * Code-behind for the audio call page, whose constructor does nothing but load its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioCallPage : ContentPage
    {
        public AudioCallPage()
        {
            InitializeComponent();
        }
    }
}
