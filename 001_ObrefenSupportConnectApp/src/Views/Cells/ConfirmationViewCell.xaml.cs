/*
 * Xamarin.Forms list cell that loads its compiled XAML layout, then binds it to a new confirmation
 * message view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationViewCell : ViewCell
    {

        ConfirmationMsgViewModel confirmationvm;

        public ConfirmationViewCell()
        {
            InitializeComponent();
            confirmationvm = new ConfirmationMsgViewModel();
            // Each cell instance creates its own view model, so cells share no binding state.
            BindingContext = confirmationvm;
        }
    }
}
