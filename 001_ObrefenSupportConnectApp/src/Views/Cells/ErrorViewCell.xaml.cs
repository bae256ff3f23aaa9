/*
 * List cell whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorViewCell : ViewCell
    {
        public ErrorViewCell()
        {
            // Without this call the cell's View is never built.
            InitializeComponent();
        }
    }
}
