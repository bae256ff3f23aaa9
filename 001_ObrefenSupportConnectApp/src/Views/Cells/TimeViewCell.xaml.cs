/*
 * A Xamarin.Forms list cell whose content is defined in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeViewCell : ViewCell
    {
        public TimeViewCell()
        {
            // Loads the XAML-defined views into this cell.
            InitializeComponent();
        }
    }
}
