/*
 * Builds a XAML-compiled list cell whose constructor only loads its layout from the markup.
 */
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : ViewCell
    {
        public OutgoingViewCell()
        {
            this.InitializeComponent();
        }
    }
}
