using System;
using System.Text.RegularExpressions;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoViewCelliOS : ViewCell
    {
        /// <summary>
        /// Resolved from App.Container in the constructor and set as this cell's own
        /// BindingContext; OnSendClicked does not use it and reads the view model from the
        /// grandparent instead.
        /// </summary>
        ChatPageViewModel chatpageViewModel;
        /// <summary>
        /// One instance is created per cell and reused for every send, so a field keeps its last
        /// accepted value until a later successful validation overwrites it.
        /// </summary>
        UserInfo userInfoModel;
        /// <summary>
        /// Each flag is rewritten by its validator on every send tap, so they always reflect the
        /// latest tap rather than earlier state.
        /// </summary>
        bool ValidUserName, ValidPhoneNo, ValidEmailId, ValidSerialNo, ValidModelNumber;
        Regex EmailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");

        public UserInfoViewCelliOS()
        {
            // Created before InitializeComponent so the model exists before any XAML-wired handler
            // can run.
            userInfoModel = new UserInfo();
            InitializeComponent();
            chatpageViewModel = App.Container.Resolve<ChatPageViewModel>();
            this.BindingContext = chatpageViewModel;
        }

        /// <summary>
        /// Each validator shows or hides its error label, sets its flag and, when valid, copies its
        /// entry into userInfoModel. The command runs only when every flag is set. The cell's
        /// grandparent must have a ChatPageViewModel as its BindingContext, or the cast gives null
        /// and Execute throws.
        /// </summary>
        public void OnSendClicked(Object sender, EventArgs e)
        {
            // All five validators run before the check, with no early exit, so one tap updates
            // every error label at once instead of stopping at the first bad field.
            ValidateUserName();
            ValidatePhoneNumber();
            ValidateEmail();
            ValidateSerialNo();
            ValidateModelNo();
            if (!(ValidUserName && ValidPhoneNo && ValidEmailId && ValidSerialNo && ValidModelNumber))
            {
                return;
            }
            (((this.Parent).Parent).BindingContext as ChatPageViewModel).OnSendUserFormCommand.Execute(userInfoModel);
        }

        void ValidateUserName()
        {
            // The null-or-empty test and the Trim test below together reject whitespace-only names
            // such as "   " with the same "Required" message.
            if (string.IsNullOrEmpty(UserName.Text))
            {
                UserNameError.IsVisible = true;
                UserNameError.Text = "Required";
                ValidUserName = false;
            }
            else if (UserName.Text.Trim() == "")
            {
                UserNameError.IsVisible = true;
                UserNameError.Text = "Required";
                ValidUserName = false;
            }
            else
            {
                UserNameError.IsVisible = false;
                ValidUserName = true;
                userInfoModel.username = UserName.Text;
            }
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Moves focus back to the UserName entry on every text change this handler receives.
            UserName.Focus();
        }

        void ValidatePhoneNumber()
        {
            // Empty and whitespace-only input return early, so the length and pattern checks below
            // only ever see text with some non-space character.
            if (string.IsNullOrEmpty(PhoneNumber.Text))
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = "Invalid Phone Number";
                ValidPhoneNo = false;
                return;
            }
            else if (PhoneNumber.Text.Trim() == "")
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = "Invalid Phone Number";
                ValidPhoneNo = false;
                return;
            }
            else
            {
                PhoneNumberError.IsVisible = false;
                // This true is provisional; the length and pattern checks below always set the
                // flag again.
                ValidPhoneNo = true;
            }
            // A text that is not empty gets here with ValidPhoneNo already true. Length 10 or less
            // is rejected, and any longer text must match IsPhoneNumberValid.
            if (PhoneNumber.Text.Length <= 10)
            {
                PhoneNumberError.IsVisible = true;
                PhoneNumberError.Text = "Invalid Phone Number";
                ValidPhoneNo = false;
            }
            else
            {
                if (IsPhoneNumberValid(PhoneNumber.Text) == false)
                {
                    PhoneNumberError.IsVisible = true;
                    PhoneNumberError.Text = "Invalid Phone Number";
                    ValidPhoneNo = false;
                }
                else
                {
                    PhoneNumberError.IsVisible = false;
                    ValidPhoneNo = true;
                    userInfoModel.phone_number = PhoneNumber.Text;
                }
            }
        }

        /// <summary>
        /// Only the null or empty case shows "Required"; whitespace-only text reaches IsEmailValid,
        /// fails there and shows "Invalid Email Id".
        /// </summary>
        void ValidateEmail()
        {
            if (string.IsNullOrEmpty(EmailId.Text))
            {
                EmailError.IsVisible = true;
                EmailError.Text = "Required";
                ValidEmailId = false;
            }
            else if (IsEmailValid(EmailId.Text) == false)
            {
                EmailError.IsVisible = true;
                EmailError.Text = "Invalid Email Id";
                ValidEmailId = false;
            }
            else
            {
                EmailError.IsVisible = false;
                ValidEmailId = true;
                userInfoModel.email_address = EmailId.Text;
            }
        }
        public bool IsEmailValid(string email)
        {
            // Whitespace-only input returns false without running the regex.
            if (String.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            else
            {
                return EmailRegex.IsMatch(email);
            }
        }
        /// <summary>
        /// Static, so it reads no cell state; with the length check in ValidatePhoneNumber,
        /// "+1234567890" (11 characters) passes, while "12345678901" (11 characters, no plus) fails
        /// here.
        /// </summary>
        public static bool IsPhoneNumberValid(string number)
        {
            // Matches a plus sign followed by ten or more digits, such as "+12345678901".
            var match = Regex.Match(number, @"^(\+[0-9]{10,})$");
            return match.Success;
        }

        void ValidateSerialNo()
        {
            // Allows only ASCII letters, digits and spaces; "AB 12" passes and "AB-12" fails. The
            // * would accept an empty string, but the two checks above catch empty and blank text
            // first.
            Regex regEx = new Regex("^[a-zA-Z0-9 ]*$");
            if (string.IsNullOrEmpty(ProductSerialNo.Text))
            {
                ProductSerialNoError.IsVisible = true;
                ProductSerialNoError.Text = "Please enter the Serial Number";
                ValidSerialNo = false;
            }
            else if (ProductSerialNo.Text.Trim() == "")
            {
                ProductSerialNoError.IsVisible = true;
                ProductSerialNoError.Text = "Please enter the Serial Number";
                ValidSerialNo = false;
            }
            else if (regEx.IsMatch(ProductSerialNo.Text))
            {
                ProductSerialNoError.IsVisible = false;
                ValidSerialNo = true;
                userInfoModel.product_serialnumber = ProductSerialNo.Text;
            }
            else
            {
                ProductSerialNoError.IsVisible = true;
                ProductSerialNoError.Text = "Please enter valid Serial Number";
                ValidSerialNo = false;
            }

        }
        void ValidateModelNo()
        {
            // Same pattern as the serial number check: ASCII letters, digits and spaces only, with
            // empty and blank input rejected earlier.
            Regex regEx = new Regex("^[a-zA-Z0-9 ]*$");
            if (string.IsNullOrEmpty(ModelNo.Text))
            {
                ModelNoError.IsVisible = true;
                ModelNoError.Text = "Please enter the Model Number";
                ValidModelNumber = false;
            }
            else if (ModelNo.Text.Trim() == "")
            {
                ModelNoError.IsVisible = true;
                ModelNoError.Text = "Please enter the Model Number";
                ValidModelNumber = false;
            }
            else if (regEx.IsMatch(ModelNo.Text))
            {
                ModelNoError.IsVisible = false;
                ValidModelNumber = true;
                // The model number text is stored in the product_name field of the model.
                userInfoModel.product_name = ModelNo.Text;
            }
            else
            {
                ModelNoError.IsVisible = true;
                ModelNoError.Text = "Please enter valid Model Number";
                ValidModelNumber = false;
            }

        }



        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            var popup = new PrinterSerialPopupPage();
            // The returned task is not awaited, so the tap handler returns before the popup
            // finishes appearing, and any error from PushAsync is not observed here.
            PopupNavigation.Instance.PushAsync(popup);
        }
    }
}
