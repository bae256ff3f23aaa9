/*
 * Shows the login screen without a navigation bar, binds it to a LoginViewModel that gets this
 * page's navigation, records that the first login has passed, and blocks the back button.
 */
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    public partial class LogInPage : ContentPage
    {
        private LoginViewModel loginViewModel;

        public LogInPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            loginViewModel = new LoginViewModel(this.Navigation);
            BindingContext = loginViewModel;
            Application.Current.Properties["first_login"] = "false";
            Application.Current.SavePropertiesAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
