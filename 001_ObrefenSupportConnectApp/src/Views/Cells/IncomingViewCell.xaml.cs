/*
 * Builds a list cell whose layout is compiled from its XAML; the constructor loads that layout,
 * and both lifecycle overrides only defer to the base ViewCell.
 */
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncomingViewCell : ViewCell
    {
        public IncomingViewCell()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
