/*
 * Builds and checks a support contact form shown as a cell in the chat list, covering name, phone,
 * email, product serial, model number and problem text. On send, each field is validated in turn.
 * Each check sets its own flag and error label and copies accepted text into one shared UserInfo
 * object. That object then goes to the send command of the chat page view model, which the cell
 * reaches by walking four Parent levels up. A status event from the view model can lock the whole
 * form or fill in the model number, and focus handlers scroll or shift the chat list on Android.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Autofac;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoViewCell : ViewCell, ILiveAgentStatusListener
    {
        /// <summary>
        /// Holds accepted field values plus language and country data for the life of the cell and
        /// is passed on every send. If a later check fails, values stored by an earlier send stay
        /// in it.
        /// </summary>
        UserInfo userInfo;
        ChatPageViewModel chatpageViewModel;
        IAnalyticsService analyticsService;
        Regex EmailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
        /// <summary>
        /// These flags hold the results of the latest validation pass, and OnSendClicked treats the
        /// form as valid only when all six are true.
        /// </summary>
        bool ValidUserName;
        bool ValidPhoneNo;
        bool ValidEmailId;
        bool ValidSerialNo;
        bool ValidModelNumber;
        bool ValidProblemStm;
        string _modelNoValue;
        string SerialWarningTextColor;
        /// <summary>
        /// Lets Handle_TextChanged scroll the chat list once per focus. A scroll clears it and
        /// Handle_Unfocused sets it again.
        /// </summary>
        bool shouldRefocus = true;

        /// <summary>
        /// Creates userInfo before the XAML loads, so handlers wired by InitializeComponent already
        /// have it. It resolves the shared chat view model from the container and subscribes to its
        /// status event, so OnStatusListener receives events raised there.
        /// </summary>
        public UserInfoViewCell()
        {
            userInfo = new UserInfo();
            InitializeComponent();
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
            analyticsService = DependencyService.Get<IAnalyticsService>();
            chatpageViewModel.LiveAgentStatusEvent += OnStatusListener;
            GetUserInfo();
            SerialWarningTextColor = "#FF7F00";
            ProblemStatement.Focused += ProblemStatement_Focused;
            ProblemStatement.Unfocused += ProblemStatement_Unfocused;
            SubmitButton.IsEnabled = false;
            SetSubmitButtonBackgroundColor();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Every validator runs and none short-circuits, so all error labels update in one tap.
        /// queue_name is set before the check, so both branches send it.
        /// </summary>
        public void OnSendClicked(object sender, EventArgs e)
        {
            try
            {
                ValidateUserName();
                ValidatePhoneNumber();
                ValidateEmail();
                ValidateProductSerialNo();
                ValidateModelNo();
                ValidateProblemStatement();
                userInfo.queue_name = "Support";
                // Both branches run the same send command with the same userInfo. Only
                // IsSnackBarVisible differs, and language, country and an empty lastname are
                // filled in only when every field passed.
                if (ValidUserName && ValidPhoneNo && ValidEmailId && ValidSerialNo && ValidModelNumber && ValidProblemStm)
                {
                    chatpageViewModel.IsSnackBarVisible = false;
                    GetlangaugeAndCountryInfo();
                    userInfo.lastname = "";
                    (this.Parent.Parent.Parent.Parent.BindingContext as ChatPageViewModel).OnSendUserFormCommand.Execute(userInfo);
                }
                else
                {
                    chatpageViewModel.IsSnackBarVisible = true;
                    (this.Parent.Parent.Parent.Parent.BindingContext as ChatPageViewModel).OnSendUserFormCommand.Execute(userInfo);
                }
            }
            catch (Exception ex)
            {
                // An exception from any validator or from the send lands here and shows the view
                // model's generic error.
                Console.Write(ex);
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }

        }

        /// <summary>
        /// Walks the element tree recursively from element. Entries become read-only and silver
        /// instead of disabled, whatever enable is, while other elements get IsEnabled set to
        /// enable. Children are visited only under elements implementing ILayout, and every call
        /// turns the submit button silver.
        /// </summary>
        private void EnableElementAndChildren(VisualElement element, bool enable)
        {
            if (element is Entry)
            {
                (element as Entry).IsReadOnly = true;
                (element as Entry).TextColor = Color.Silver;
            }
            else
            {
                element.IsEnabled = enable;
            }

            if (element is ILayout)
            {
                foreach (var child in (element as Layout).LogicalChildren)
                {
                    if (child is VisualElement)
                    {
                        EnableElementAndChildren(child as VisualElement, enable);
                    }
                }
            }
            SubmitButton.BackgroundColor = Color.Silver;
        }

        /// <summary>
        /// Green when the button is enabled, silver when it is not. The colour is not bound to
        /// IsEnabled, so call this after every change to it.
        /// </summary>
        private void SetSubmitButtonBackgroundColor()
        {
            SubmitButton.BackgroundColor = SubmitButton.IsEnabled ? Color.FromHex("#27800E") : Color.Silver;
        }

        /// <summary>
        /// Checks in order for empty text, whitespace only, then letters and spaces only. The first
        /// failure shows its message and returns with ValidUserName false.
        /// </summary>
        private void ValidateUserName()
        {
            if (string.IsNullOrEmpty(UserName.Text))
            {
                UserNameError.IsVisible = true;
                UserNameError.Text = AppResources.RequiredTxt;
                ValidUserName = false;
                return;
            }


            if (UserName.Text.Trim() == "")
            {
                UserNameError.IsVisible = true;
                UserNameError.Text = AppResources.RequiredTxt;
                ValidUserName = false;
                return;
            }

            if (!IsNameValid(UserName.Text))
            {
                UserNameError.IsVisible = true;
                UserNameError.Text = AppResources.ValidName;
                ValidUserName = false;
                return;
            }

            UserNameError.IsVisible = false;
            ValidUserName = true;
            // On success, the stored username decides the mapping. If it contains the localized
            // Guest word, username becomes the literal Guest, and the typed text becomes both
            // firstname and the saved GuestName. userInfo.username must already be non-null here.
            if (userInfo.username.Contains(AppResources.Guest))
            {
                userInfo.username = "Guest";
                userInfo.firstname = UserName.Text;
                Constants.GuestName = UserName.Text;
            }
            else
            {
                userInfo.username = UserName.Text;
                userInfo.firstname = UserName.Text;
            }
        }

        /// <summary>
        /// The phone is marked valid and stored as soon as it is non-blank, and the length and
        /// pattern checks below may reverse that. The flag keeps whatever value the last branch
        /// reached sets.
        /// </summary>
        private void ValidatePhoneNumber()
        {
            if (string.IsNullOrEmpty(PhoneNumber.Text))
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = AppResources.RequiredTxt;
                ValidPhoneNo = false;
                return;
            }

            if (PhoneNumber.Text.Trim() == "")
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = AppResources.RequiredTxt;
                ValidPhoneNo = false;
                return;
            }

            PhoneNumberError.IsVisible = false;
            ValidPhoneNo = true;
            userInfo.phone_number = PhoneNumber.Text;
            // The raw length, spaces included, must be at least 7 before the pattern is tried. For
            // example, "555 1234" has length 8 and passes here, and its normalised form "5551234"
            // has 7 characters, which the pattern accepts.
            if (PhoneNumber.Text.Length >= 7)
            {
                if (IsPhoneNumberValid(PhoneNumber.Text))
                {
                    PhoneNumberError.IsVisible = false;
                    ValidPhoneNo = true;
                    userInfo.phone_number = PhoneNumber.Text;
                }
                else
                {
                    PhoneNumberError.IsVisible = true;
                    PhoneNumberError.Text = AppResources.InvalidPhoneTxt;
                    ValidPhoneNo = false;
                    return;
                }
            }
            else
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = AppResources.InvalidPhoneTxt;
                ValidPhoneNo = false;
                return;
            }
        }

        /// <summary>
        /// Empty text fails as required, and otherwise IsEmailValid decides. Whitespace-only text
        /// reaches IsEmailValid, which trims it and rejects it, so the invalid-email message shows
        /// rather than the required one.
        /// </summary>
        private void ValidateEmail()
        {
            if (string.IsNullOrEmpty(EmailId.Text))
            {
                EmailError.IsVisible = true;
                EmailError.Text = AppResources.RequiredTxt;
                ValidEmailId = false;
                return;
            }

            if (!IsEmailValid(EmailId.Text))
            {
                EmailError.IsVisible = true;
                EmailError.Text = AppResources.InvalidEmailTxt;
                ValidEmailId = false;
                return;
            }

            EmailError.IsVisible = false;
            ValidEmailId = true;
            userInfo.email_address = EmailId.Text;
        }
        public bool IsEmailValid(string email)
        {
            email = email.Trim();
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return EmailRegex.IsMatch(email);
        }
        /// <summary>
        /// Strips all whitespace, then requires 7 to 20 characters drawn from digits, *, #, + and
        /// -. For example, "+1 555-123-4567" becomes "+1555-123-4567", which has 14 characters and
        /// matches.
        /// </summary>
        public static bool IsPhoneNumberValid(string number)
        {
            var normalisedNumber = Regex.Replace(number, @"[\s]", "");
            return Regex.Match(normalisedNumber, @"^([0-9*#+-]{7,20})$").Success;
        }
        /// <summary>
        /// Requires at least one character and allows only ASCII letters and spaces, so accented or
        /// hyphenated names fail.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            return Regex.Match(name, @"^[A-Za-z ]+$").Success;
        }

        /// <summary>
        /// Checks only for emptiness, so whitespace counts as present. A failure also disables the
        /// submit button and sets the error label height to 58. A success sets only the flag and
        /// does not copy the serial into userInfo.
        /// </summary>
        private void ValidateProductSerialNo()
        {
            if (string.IsNullOrEmpty(ProductSerialNo.Text))
            {
                ProductSerialNoError.IsVisible = true;
                ProductSerialNoError.HeightRequest = 58;
                ProductSerialNoError.Text = AppResources.ProductSerialErrorTxt;
                ValidSerialNo = false;
                SubmitButton.IsEnabled = false;
                SetSubmitButtonBackgroundColor();
                return;
            }
            else
            {
                ValidSerialNo = true;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only text fails, and otherwise the model text becomes
        /// product_name.
        /// </summary>
        private void ValidateModelNo()
        {
            if (string.IsNullOrEmpty(ModelNo.Text) || ModelNo.Text.Trim() == "")
            {
                ModelNoError.IsVisible = true;
                ModelNoError.Text = AppResources.ModelNumErrorTxt;
                ValidModelNumber = false;
                return;
            }
            else
            {
                ModelNoError.IsVisible = false;
                ValidModelNumber = true;
                userInfo.product_name = ModelNo.Text;
            }
        }

        /// <summary>
        /// Same empty and whitespace checks as the name, and the accepted text becomes
        /// problem_statement.
        /// </summary>
        private void ValidateProblemStatement()
        {
            if (string.IsNullOrEmpty(ProblemStatement.Text))
            {
                ProblemStatementErr.IsVisible = true;
                ProblemStatementErr.Text = AppResources.ProbStmErrorTxt;
                ValidProblemStm = false;
                return;
            }

            if (ProblemStatement.Text.Trim() == "")
            {
                ProblemStatementErr.IsVisible = true;
                ProblemStatementErr.Text = AppResources.ProbStmErrorTxt;
                ValidProblemStm = false;
                return;
            }

            ProblemStatementErr.IsVisible = false;
            ValidProblemStm = true;
            userInfo.problem_statement = ProblemStatement.Text;
        }

        /// <summary>
        /// Runs the serial lookup when the serial field loses focus. Any exception is caught and
        /// dropped here, so it does not escape this async void handler.
        /// </summary>
        async void Handle_ProductSrlUnfocused(object sender, FocusEventArgs args)
        {
            try
            {
                await ValidateProductSrlInSNow();
            }
            catch (Exception)
            {
            }
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // The popup push is not awaited, so the analytics event is logged right away.
            PopupNavigation.Instance.PushAsync(new PrinterSerialPopupPage(),/*animate: */true);
            analyticsService.PushFirebaseEvent("serial_number_find");
        }

        string ReturnUserName(string userName)
        {
            // Returns an empty string for any name containing the localized Guest word.
            if (!userName.Contains(AppResources.Guest))
            {
                return userName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills language and country into userInfo, then prefills the name and email entries from
        /// the logged-in user. The returned object is the shared userInfo, and the local first and
        /// last names are not written into it.
        /// </summary>
        public UserInfo GetUserInfoData()
        {
            string name = string.Empty;
            string email = string.Empty;
            string firstName = string.Empty;
            string lastName = string.Empty;

            GetlangaugeAndCountryInfo();

            IAuthenticationService authService = DependencyService.Resolve<IAuthenticationService>();
            try
            {
                User user = new User();
                user = authService.GetLoggedInUser();

                // A null user, or one with no given name, is treated as a guest and gets the Guest
                // text with an empty email.
                if (user != null && !string.IsNullOrEmpty(user.GivenName))
                {
                    if (user.FamilyName != null)
                    {
                        name = user.GivenName + " " + user.FamilyName;
                        firstName = user.GivenName;
                        lastName = user.FamilyName;

                    }
                    else
                    {
                        name = user.GivenName;
                        firstName = user.GivenName;
                        lastName = user.GivenName;
                    }
                    email = user?.Email;
                }
                else
                {
                    name = AppResources.Guest;
                    firstName = AppResources.Guest;
                }

            }
            catch (Exception ex)
            {
                // If the lookup throws, name and email stay empty, so both entries are cleared.
                Console.WriteLine(ex);
            }
            UserName.Text = name;
            EmailId.Text = email;
            return userInfo;
        }

        /// <summary>
        /// On Android, the first text change in a focused entry scrolls the chat list so the first
        /// form message sits at the bottom. shouldRefocus then stays false, so further typing does
        /// not scroll again until Handle_Unfocused sets it back.
        /// </summary>
        public void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entryField = sender as Entry;

            if (entryField != null && entryField.IsFocused && shouldRefocus)
            {
                if (this?.Parent?.Parent?.Parent?.Parent is ChatPage parent && Device.RuntimePlatform == Device.Android)
                {
                    var viewModel = parent.ChatListProperty.BindingContext as ChatPageViewModel;

                    if (viewModel != null)
                    {
                        // Picks the first message whose agent response type is form.
                        var firstMessageToScrollTo = viewModel.Messages.FirstOrDefault(x => x.AgentResponse.MessageType == ResponseType.form);
                        parent.ChatListProperty.ScrollTo(firstMessageToScrollTo, ScrollToPosition.End, false);
                        shouldRefocus = false;
                    }
                }
            }
        }

        public void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            shouldRefocus = true;
        }

        /// <summary>
        /// Resets the list offset on every platform, so the lift applied on Android does not linger
        /// after focus leaves.
        /// </summary>
        private void ProblemStatement_Unfocused(object sender, FocusEventArgs e)
        {
            if (this?.Parent?.Parent?.Parent?.Parent is ChatPage parent)
            {
                parent.ChatListProperty.TranslationY = 0;
            }
        }

        private void ProblemStatement_Focused(object sender, FocusEventArgs e)
        {
            if (this?.Parent?.Parent?.Parent?.Parent is ChatPage parent && Device.RuntimePlatform == Device.Android)
            {
                // Lifts the chat list by 250 units while the problem field has focus on Android.
                parent.ChatListProperty.TranslationY = -250;
            }
        }

        /// <summary>
        /// Opens the model-number picker through the page's view model when the model entry gains
        /// focus and the name entry does not have focus. The call is posted to the main thread.
        /// </summary>
        private void HandleModelNo_Focused(object sender, FocusEventArgs e)
        {
            if (this?.Parent?.Parent?.Parent?.Parent is ChatPage && ModelNo.IsFocused && !UserName.IsFocused)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ((this.Parent.Parent.Parent.Parent as ChatPage).BindingContext as ChatPageViewModel).NavigateToModelNo(ModelNo.Text);
                });
            }
        }

        private void HandleModelNo_Unfocused(object sender, FocusEventArgs e)
        {
            // Losing focus takes the same path as completing the entry and moves focus to the
            // problem statement label.
            HandleModelNo_Completed(sender, e);
        }

        private void HandleModelNo_Completed(object sender, EventArgs e)
        {
            ProbStmtLbl.Focus();
        }

        /// <summary>
        /// The language comes from the saved HumanLanguage property, or English if reading it
        /// fails, and is mapped through HumanLanguageCode. If the lookup leaves it empty, en is
        /// used. A non-empty DebugCountryCode preference overrides the country, which otherwise is
        /// USA, and osLanguage comes from the device locale.
        /// </summary>
        void GetlangaugeAndCountryInfo()
        {
            var currentLanguage = string.Empty;
            string countryCode = string.Empty;

            try
            {
                currentLanguage = Application.Current.Properties["HumanLanguage"].ToString();
            }
            catch
            {
                currentLanguage = "English";
            }

            HumanLanguageCode.TryGetValue(currentLanguage, out currentLanguage);
            if (string.IsNullOrEmpty(currentLanguage))
            {
                currentLanguage = "en";
            }

            LocaleInfo localeInfo = DependencyService.Get<ILocaleManager>().GetCurrentLocale();

            var debugCountryCode = Preferences.Get("DebugCountryCode", "");
            if (!string.IsNullOrEmpty(debugCountryCode))
            {
                // The country fields are set here and again below to the same value.
                userInfo.cust_country = debugCountryCode;
                userInfo.osCountry = debugCountryCode;
                countryCode = debugCountryCode;
            }
            else
            {
                countryCode = "USA";
            }
            userInfo.interaction_language = currentLanguage;
            userInfo.cust_country = countryCode;
            userInfo.osCountry = countryCode;
            userInfo.osLanguage = localeInfo.LanguageCode;
        }

        /// <summary>
        /// A response whose Success is anything other than the string "false", null included, locks
        /// the whole form. A non-empty ModelNoValue replaces the model entry text, and events of
        /// any other type are ignored.
        /// </summary>
        public void OnStatusListener(object sender, EventArgs e)
        {
            var modelNoChangeEvent = e as LiveAgentStatusEventArgs;
            if (modelNoChangeEvent != null && modelNoChangeEvent.UserInfoRes != null && modelNoChangeEvent.UserInfoRes.Success != "false")
            {
                EnableElementAndChildren(UserViewCell, false);
            }
            if (modelNoChangeEvent != null)
            {
                if (!string.IsNullOrEmpty(modelNoChangeEvent?.ModelNoValue))
                {
                    ModelNo.Text = modelNoChangeEvent.ModelNoValue;
                }
            }
        }

        /// <summary>
        /// Tapping the model frame opens the same picker as focusing the entry, but without the
        /// focus checks.
        /// </summary>
        private void OnFrameTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            if (this?.Parent?.Parent?.Parent?.Parent is ChatPage)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ((this.Parent.Parent.Parent.Parent as ChatPage).BindingContext as ChatPageViewModel).NavigateToModelNo(ModelNo.Text);
                });
            }
        }
    }
}
