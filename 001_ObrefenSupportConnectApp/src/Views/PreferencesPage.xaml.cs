/*
 * Lets the user turn a routing-code override on or off and then go on to the login page, keeping
 * the choice in Application.Current.Properties under "override_selected" and "override_text". The
 * constructor creates a PreferenceViewModel, and ButtonVisibility then reads "first_login" to
 * choose which header controls show and to restore the checkbox, entry and button flags from the
 * stored properties. A checkbox change writes the new selection back and recomputes the view-model
 * flags, and OnNextClick reads the same keys to decide whether to navigate. Appearing and checkbox
 * changes both scroll to the last stack, with separate controls for Android and other platforms.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
namespace Obrefen.Support.ConnectApp.Views
{
    using System;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;
    using Microsoft.AppCenter.Crashes;
    using System.Threading.Tasks;

    public partial class PreferencesPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesPage"/> class.
        /// </summary>
        public PreferencesPage()
        {
            this.InitializeComponent();

            // The view model gets this page's Navigation, so it can push pages itself.
            this.BindingContext = new ViewModels.PreferenceViewModel(this.Navigation);

            // Must run after BindingContext is set, because ButtonVisibility only sets view-model
            // flags when BindingContext is not null.
            this.ButtonVisibility();
        }

        /// <summary>
        /// On Appearing the preferences page.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.Green;
                // The scroll is queued on the main thread, so it runs after OnAppearing returns,
                // and any exception it throws is not caught by the surrounding try.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // Scrolls to a y offset equal to laststack's height, not to laststack's
                        // position; for example, a stack 120 units tall gives y = 120.
                        await this.prfScrollView.ScrollToAsync(0, this.laststack.Height, true);
                    }
                    else
                    {

                        // A 10 ms pause comes before scrolling to the end of laststack1 on
                        // non-Android platforms.
                        await Task.Delay(10);
                        await this.prfScrollView1.ScrollToAsync(this.laststack1, ScrollToPosition.End, true);
                    }

                });
            }
            catch (Exception e)
            {
                // Failures from the cast or the base call are reported to App Center instead of
                // ending the app.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Clean-up tasks that should perform on page disappear
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model's own clean-up only runs when the binding context is a
            // PreferenceViewModel.
            var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
            if (viewModel != null)
            {
                viewModel.OnDisappearing();
            }
        }

        private void OnNextClick(object sender, EventArgs e)
        {
            // The cast expects "override_selected" to be present and boxed as a bool;
            // ButtonVisibility and the checkbox handler store it.
            if ((bool)Application.Current.Properties["override_selected"])
            {
                if (Application.Current.Properties.ContainsKey("override_text"))
                {
                    // With the override on, only a stored code longer than one character lets the
                    // user go on: "AB" proceeds, while "A" or "" does nothing.
                    if (Application.Current.Properties["override_text"].ToString().Length > 1)
                    {
                        ((App)Application.Current).SetAuthenticationService();
                        // The authentication service is set up before the login page is pushed, so
                        // the page uses the current override choice.
                        this.Navigation.PushAsync(new LogInPage());
                    }
                }
                else
                {
                    // Reached only when no code was ever stored, so the routing error is shown
                    // instead of navigating.
                    var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
                    if (this.BindingContext != null)
                    {
                        viewModel.isRoutingErrorVisibile = true;
                    }
                }
            }
            else
            {
                ((App)Application.Current).SetAuthenticationService();
                // With no override selected, login goes ahead without checking any code.
                this.Navigation.PushAsync(new LogInPage());
            }
        }

        /// <summary>
        /// Handles the checkbox checked change event.
        /// </summary>
        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Uses the same platform-specific scroll as OnAppearing, so the controls revealed by
            // the checkbox come into view.
            Device.BeginInvokeOnMainThread(async () =>
            {

                if (Device.RuntimePlatform == "Android")
                {
                    await this.prfScrollView.ScrollToAsync(0, this.laststack.Height, true);
                }
                else
                {

                    await Task.Delay(10);
                    await this.prfScrollView1.ScrollToAsync(this.laststack1, ScrollToPosition.End, true);
                }

            });
            // The selection is read from the view model's isRoutingCodeChecked rather than from
            // the event args, so it falls back to false without a binding context.
            var isSelected = false;
            var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;

            if (this.BindingContext != null)
            {
                isSelected = viewModel.isRoutingCodeChecked;
            }

            // The entry, the apply button and the label follow the checkbox.
            viewModel.isRoutingCodeEntry = isSelected;
            viewModel.isApplyVisible = isSelected;
            viewModel.isRoutingCodeLabel = isSelected;
            Application.Current.Properties["override_selected"] = isSelected;
            // The save starts without being awaited, and the key is then assigned again with the
            // same value.
            Application.Current.SavePropertiesAsync();
            Application.Current.Properties["override_selected"] = isSelected;

            if (isSelected)
            {

                if (Application.Current.Properties.ContainsKey("override_text"))
                {
                    // A stored code of two or more characters keeps navigation enabled unless the
                    // entry is still editable, meaning the code is not applied yet; in that case
                    // Apply shows, Edit hides and the routing error appears.
                    if (Application.Current.Properties["override_text"].ToString().Length > 1)
                    {
                        viewModel.navButton = true;
                        if (viewModel.isCodeEntryEnabled)
                        {
                            viewModel.isApplyVisible = true;
                            viewModel.isEditVisible = false;
                            viewModel.navButton = false;
                            viewModel.isRoutingErrorVisibile = true;
                        }
                        else
                        {
                            // The code is locked in, so only Edit is offered.
                            viewModel.isEditVisible = true;
                            viewModel.isApplyVisible = false;
                        }
                    }
                    else
                    {
                        // A stored code of zero or one character blocks navigation and shows the
                        // routing error.
                        viewModel.navButton = false;
                        viewModel.isRoutingErrorVisibile = true;
                    }
                }
                else
                {
                    // No code key yet: navigation stays blocked until a code is applied.
                    viewModel.navButton = false;
                    viewModel.isApplyVisible = isSelected;
                    viewModel.isRoutingErrorVisibile = true;
                }
            }
            else
            {
                // Unchecking clears both error messages and the edit and apply buttons and allows
                // navigation again.
                viewModel.navButton = true;
                viewModel.isEditVisible = false;
                viewModel.isApplyVisible = false;
                viewModel.isRoutingErrorVisibile = false;
                viewModel.isInvalidRoutingErrorVisibile = false;
                // The stored code is cleared only while the entry is editable; a locked code is
                // kept.
                if (viewModel.isCodeEntryEnabled)
                {
                    Application.Current.Properties["override_text"] = string.Empty;
                }
            }
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Shows the routing-code information popup with animation.
            PopupNavigation.Instance.PushAsync(new RoutingCodeInfoPopup(), true);
        }
        private void ButtonVisibility()
        {
            try
            {
                // A missing "first_login" key throws here and is caught below; values other than
                // "true" and "false" leave every control as it is.
                var loginFlag = Application.Current.Properties["first_login"].ToString();
                if (loginFlag.Equals("false"))
                {
                    // For a returning user the forward buttons and agent image are hidden and the
                    // user details are shown; both copies of each control, plain and with suffix
                    // 1, are set.
                    this.ForwardButton.IsVisible = false;
                    this.ForwardButton1.IsVisible = false;
                    this.nameText.IsVisible = true;
                    this.EmailIdText.IsVisible = true;
                    this.initialText.IsVisible = true;
                    this.agentImage.IsVisible = false;
                    this.nameText1.IsVisible = true;
                    this.EmailIdText1.IsVisible = true;
                    this.initialText1.IsVisible = true;
                    this.agentImage1.IsVisible = false;
                    // Defaults the flag to false so the bool cast below cannot fail on a missing
                    // key.
                    if (!Application.Current.Properties.ContainsKey("override_selected"))
                    {
                        Application.Current.Properties["override_selected"] = false;
                    }

                    if (!(bool)Application.Current.Properties["override_selected"])
                    {
                        if (this.BindingContext != null)
                        {
                            var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
                            // No override: the code controls are hidden, navigation is allowed,
                            // and any stored code is cleared.
                            viewModel.isRoutingCodeEntry = false;
                            viewModel.isApplyVisible = false;
                            viewModel.isRoutingCodeLabel = false;
                            viewModel.navButton = true;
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
                            // A saved code of two or more characters counts as applied: both
                            // entries are locked and greyed, Edit is shown, and the box is
                            // checked.
                            if (Application.Current.Properties["override_text"].ToString().Length > 1)
                            {
                                if (this.BindingContext != null)
                                {
                                    var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
                                    this.RoutingCode.IsEnabled = false;
                                    this.RoutingCode1.IsEnabled = false;
                                    viewModel.backGroundColor = Color.FromRgb(240, 237, 237);
                                    viewModel.isApplyVisible = false;
                                    viewModel.isEditVisible = true;
                                    viewModel.isRoutingCodeChecked = true;
                                    viewModel.navButton = true;
                                }
                                // The saved code is written into both entry fields on the main
                                // thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.RoutingCode.Text = Application.Current.Properties["override_text"].ToString();
                                    this.RoutingCode1.Text = Application.Current.Properties["override_text"].ToString();
                                });
                            }
                            else
                            {
                                if (this.BindingContext != null)
                                {
                                    var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
                                    // A short or empty code keeps the box checked but blocks
                                    // navigation until a valid code is applied.
                                    viewModel.isRoutingCodeChecked = true;
                                    viewModel.navButton = false;
                                }
                            }
                        }
                    }
                }
                else if (loginFlag.Equals("true"))
                {
                    // On first login the forward buttons and agent image show, the user details
                    // hide, and the title moves 20 units left.
                    this.ForwardButton.IsVisible = true;
                    this.ForwardButton1.IsVisible = true;
                    this.nameText.IsVisible = false;
                    this.EmailIdText.IsVisible = false;
                    this.initialText.IsVisible = false;
                    this.agentImage.IsVisible = true;
                    this.nameText1.IsVisible = false;
                    this.EmailIdText1.IsVisible = false;
                    this.initialText1.IsVisible = false;
                    this.agentImage1.IsVisible = true;
                    this.PreferenceTitle.Margin = new Thickness(-20, 0, 0, 0);
                    // First login always starts with the override off, and every routing-code
                    // control in the view model is reset.
                    Application.Current.Properties["override_selected"] = false;
                    if (this.BindingContext != null)
                    {
                        var viewModel = this.BindingContext as ViewModels.PreferenceViewModel;
                        viewModel.isRoutingCodeChecked = false;
                        viewModel.isRoutingCodeEntry = false;
                        viewModel.isApplyVisible = false;
                        viewModel.isEditVisible = false;
                        viewModel.isRoutingCodeLabel = false;
                        Application.Current.Properties["override_selected"] = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported to App Center, and any visibility changes made before the
                // failure stay in place.
                Crashes.TrackError(e);
            }
        }
    }
}
