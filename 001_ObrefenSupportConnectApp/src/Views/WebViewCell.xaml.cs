/*
 * Code-behind for a list cell whose content comes entirely from its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewCell : ViewCell
    {
        public WebViewCell()
        {
            InitializeComponent();
        }
    }
}
