/*
 * A list cell whose views come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusViewCell : ViewCell
    {
        public StatusViewCell()
        {
            // Builds the XAML-declared views; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
