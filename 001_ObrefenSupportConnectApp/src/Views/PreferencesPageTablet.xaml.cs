using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views
{
    public partial class PreferencesPageTablet : ContentPage
    {
        public PreferencesPageTablet()
        {
            InitializeComponent();
            // The view model is assigned before ButtonVisibility runs, because that method writes
            // view-model flags only when BindingContext is already set.
            BindingContext = new PreferenceViewModel(Navigation);
            ButtonVisibility();

        }
        protected override void OnAppearing()
        {
            // The bar colour is set again each time the page appears; the cast expects the
            // application's MainPage to be a NavigationPage.
            base.OnAppearing();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.Green;

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model gets its own teardown call when the page goes away, but only if the
            // binding context is a PreferenceViewModel.
            var viewmodel = BindingContext as PreferenceViewModel;
            if(viewmodel!=null)
            {
                viewmodel.OnDisappearing();
            }
        }
        private void OnNextClick(object sender, EventArgs e)
        {

            // This expects "override_selected" to already hold a bool; ButtonVisibility stores it
            // when "first_login" is "false" or "true", and the checkbox handler stores it on each
            // change.
            if ((bool)Application.Current.Properties["override_selected"])
            {
                if (Application.Current.Properties.ContainsKey("override_text"))
                {
                    // A stored code needs at least two characters to count: "AB" goes on to login,
                    // while "A" or "" neither navigates nor shows the error.
                    if (Application.Current.Properties["override_text"].ToString().Length > 1)
                    {
                        (Application.Current as App).SetAuthenticationService();
                        // The app's authentication service is set up before LogInPage is pushed,
                        // on both paths that reach it.
                        Navigation.PushAsync(new LogInPage());
                    }
                }
                else
                {
                    var viewModel = BindingContext as PreferenceViewModel;
                    if (BindingContext != null)
                    {
                        // A checked override with no stored code shows the routing error and stays
                        // on this page.
                        viewModel.isRoutingErrorVisibile = true;
                    }
                }

            }
            else
            {
                (Application.Current as App).SetAuthenticationService();
                // With no override selected, the user goes straight on to login without any code
                // check.
                Navigation.PushAsync(new LogInPage());
               
            }
        }
        /// <summary>
        /// The checked state is read from the view model's bound isRoutingCodeChecked, not from the
        /// event arguments, and it then drives the entry, label, Apply button and the saved
        /// "override_selected" flag.
        /// </summary>
        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            bool isCheckboxchecked = false;
            var viewmodel = BindingContext as PreferenceViewModel;
            if (BindingContext != null)
            {
                isCheckboxchecked = viewmodel.isRoutingCodeChecked;
            }
            viewmodel.isRoutingCodeEntry = isCheckboxchecked;
            viewmodel.isApplyVisible = isCheckboxchecked;
            viewmodel.isRoutingCodeLabel = isCheckboxchecked;
            Application.Current.Properties["override_selected"] = isCheckboxchecked;
            // The flag is written and persisted, so it survives a restart and is read again by
            // OnNextClick and ButtonVisibility.
            Application.Current.SavePropertiesAsync();
            Application.Current.Properties["override_selected"] = isCheckboxchecked;
            if (isCheckboxchecked)
            {
                if (Application.Current.Properties.ContainsKey("override_text"))
                {
                    // The same two-character minimum as OnNextClick decides whether the Next
                    // button is enabled.
                    if (Application.Current.Properties["override_text"].ToString().Length > 1)
                    {
                        viewmodel.navButton = true;
                        // While code entry is still editable, the code is not yet applied: Apply
                        // and the error stay visible and Next is disabled. Otherwise the code is
                        // locked and only Edit is offered.
                        if(viewmodel.isCodeEntryEnabled)
                        {
                            viewmodel.isApplyVisible = true;
                            viewmodel.isEditVisible = false;
                            viewmodel.navButton = false;
                            viewmodel.isRoutingErrorVisibile = true;
                        }
                        else
                        {
                            viewmodel.isEditVisible = true;
                            viewmodel.isApplyVisible = false;
                        }
                    }
                    else
                    {
                        viewmodel.navButton = false;
                        viewmodel.isRoutingErrorVisibile = true;
                    }
                }
                else
                {
                    // Checking the box with no stored code disables Next and shows the error until
                    // a code is applied.
                    viewmodel.navButton = false;
                    viewmodel.isApplyVisible = isCheckboxchecked;
                    viewmodel.isRoutingErrorVisibile = true;
                }

            }
            else
            {

                // Unchecking clears both error messages, hides Apply and Edit, and re-enables
                // Next.
                viewmodel.navButton = true;
                viewmodel.isEditVisible = false;
                viewmodel.isApplyVisible = false;
                viewmodel.isRoutingErrorVisibile = false;
                viewmodel.isInvalidRoutingErrorVisibile = false;
                // The stored code is cleared only while the entry is still editable, so a locked,
                // applied code is kept when the box is unchecked.
                if (viewmodel.isCodeEntryEnabled)
                {
                    Application.Current.Properties["override_text"] = string.Empty;
                }
            }
        }
        void OnTapGestureRecognizerTapped(System.Object sender, System.EventArgs args)
        {
            // Opens the routing-code help popup with animation.
            PopupNavigation.Instance.PushAsync(new RoutingCodeInfoPopup(), true);
        }
        private void ButtonVisibility()
        {
            // "first_login" must already be stored; any value other than "false" or "true" leaves
            // every control as the XAML defines it.
            string first_login = Application.Current.Properties["first_login"].ToString();
            if (first_login.Equals("false"))
            {
                // A returning user sees name, email and initials in place of the agent image and
                // forward buttons. Each control has a counterpart ending in 1 that is set the same
                // way.
                ForwardButton.IsVisible = false;
                ForwardButton1.IsVisible = false;
                nameText.IsVisible = true;
                EmailIdText.IsVisible = true;
                initialText.IsVisible = true;
                agentImage.IsVisible = false;
                nameText1.IsVisible = true;
                EmailIdText1.IsVisible = true;
                initialText1.IsVisible = true;
                agentImage1.IsVisible = false;
                if (!Application.Current.Properties.ContainsKey("override_selected"))
                {
                    // A missing flag defaults to false, so the bool cast just below and in
                    // OnNextClick has a value to read.
                    Application.Current.Properties["override_selected"] = false;
                }
                if (!(bool)Application.Current.Properties["override_selected"])
                {
                    if (BindingContext != null)
                    {
                        var viewModel = BindingContext as PreferenceViewModel;
                        viewModel.isRoutingCodeEntry = false;
                        viewModel.isApplyVisible = false;
                        viewModel.isRoutingCodeLabel = false;
                        viewModel.navButton = true;
                        // With the override off, any stored code is blanked so it cannot be reused
                        // later.
                        Application.Current.Properties["override_text"] = "";
                    }

                }
                else
                {
                    // A box checked without a code counts as an empty code.
                    if (!Application.Current.Properties.ContainsKey("override_text"))
                    {
                        Application.Current.Properties["override_text"] = "";
                    }
                    if (Application.Current.Properties.ContainsKey("override_text"))
                    {
                        // A stored code of two or more characters is shown as applied: both
                        // entries are locked and greyed, Edit replaces Apply, the box is checked
                        // and Next is enabled.
                        if (Application.Current.Properties["override_text"].ToString().Length > 1)
                        {
                            if (BindingContext != null)
                            {
                                var viewModel = BindingContext as PreferenceViewModel;
                                RoutingCode.IsEnabled = false;
                                RoutingCode1.IsEnabled = false;
                                viewModel.backGroundColor = Color.FromRgb(240, 237, 237);
                                viewModel.isApplyVisible = false;
                                viewModel.isEditVisible = true;
                                viewModel.isRoutingCodeChecked = true;
                                viewModel.navButton = true;
                            }
                            // Both entry texts are set on the main thread from the stored code.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RoutingCode.Text = Application.Current.Properties["override_text"].ToString();
                                RoutingCode1.Text = Application.Current.Properties["override_text"].ToString();
                                
                            });
                            
                        }
                        else
                        {
                            // A code shorter than two characters keeps the box checked but
                            // disables Next until a valid code is applied.
                            if (BindingContext != null)
                            {
                                var viewModel = BindingContext as PreferenceViewModel;
                                viewModel.isRoutingCodeChecked = true;
                                viewModel.navButton = false;
                            }
                        }
                    }
                }
            }
            else if (first_login.Equals("true"))
            {
                // On first login the forward buttons and agent image are shown, and the user
                // details are hidden.
                ForwardButton.IsVisible = true;
                ForwardButton1.IsVisible = true;
                nameText.IsVisible = false;
                EmailIdText.IsVisible = false;
                initialText.IsVisible = false;
                agentImage.IsVisible = true;
                nameText1.IsVisible = false;
                EmailIdText1.IsVisible = false;
                initialText1.IsVisible = false;
                agentImage1.IsVisible = true;
                // A first login always starts with the override off, whatever was saved before.
                Application.Current.Properties["override_selected"] = false;
                if (BindingContext != null)
                {
                    var viewModel = BindingContext as PreferenceViewModel;
                    // Every routing-code control is reset to unchecked and hidden for the first
                    // login.
                    viewModel.isRoutingCodeChecked = false;
                    viewModel.isRoutingCodeEntry = false;
                    viewModel.isApplyVisible = false;
                    viewModel.isEditVisible = false;
                    viewModel.isRoutingCodeLabel = false;
                    Application.Current.Properties["override_selected"] = false;
                }
            }
        }
    }

}
