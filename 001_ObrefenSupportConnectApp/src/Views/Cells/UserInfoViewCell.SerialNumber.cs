/*
 * Validates a product serial number against a remote check and fills the user-info form from
 * fetched profile data, as part of the partial UserInfoViewCell. ValidateProductSrlInSNow sends
 * the trimmed serial field to IUserInfo and, from the answer and the chat view model's entitlement
 * type, sets the error label, the submit button, the ValidSerialNo flag and the validation
 * snackbar. GetUserInfo deserializes a UserData response into the form fields and the shared
 * userInfo object. Both methods resolve their services through App.Container and catch their own
 * exceptions rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.ViewModels;
namespace Obrefen.Support.ConnectApp.Views.Cells
{
    public partial class UserInfoViewCell : ViewCell, ILiveAgentStatusListener
    {

        /// <summary>
        /// Maps six culture names, such as "fr-FR", to two-letter language codes.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCode = 
            new Dictionary<string, string> 
                { {"fr-FR", "fr"},{"de-DE", "de"}, {"en-US", "en"}, {"it-IT", "it"}, {"es-ES", "es"}, {"pt-PT", "pt"}};
        /// <summary>
        /// Maps eleven language names, written in their own language, to two-letter codes.
        /// </summary>
        private static readonly Dictionary<string, string> HumanLanguageCode =
            new Dictionary<string, string>
                { {"Français", "fr"},{"Deutsch", "de"}, {"English", "en"}, {"Italiano", "it"}, {"Español", "es"}, {"Português", "pt"}, {"Nederlands", "nl"}, {"Dansk", "da"}, {"Suomi", "fi"}, {"Svenska", "sv"}, {"Norsk", "no"} };

        /// <summary>
        /// Maps six English country names to three-letter country codes.
        /// </summary>
        private static readonly Dictionary<string, string> CountryCode =
            new Dictionary<string, string>
                { {"United States", "USA"},{"Spain", "ESP"}, {"Germany", "DEU"}, {"Italy", "ITA"}, {"France", "FRA"}, { "Portugal", "PRT"} };

        async Task ValidateProductSrlInSNow()
        {
            try
            {
                // Whitespace-only input counts as empty and goes to the else branch, which shows
                // the missing-serial error and leaves the submit button as it was.
                if (!string.IsNullOrEmpty(this.ProductSerialNo.Text?.Trim()))
                {
                    var productSerialNumberinSNow = await App.Container.Resolve<IUserInfo>().IsValidSnowProductSrlNo(this.ProductSerialNo.Text.Trim(), string.Empty);
                    // Compared case-insensitively, so an EntitlementType of "S" or "s" lets an
                    // unrecognised serial through with a warning.
                    var singleEntitlement = "S";
                    if (productSerialNumberinSNow == false)
                    {
                        this.ProductSerialNoError.IsVisible = true;
                        // Single entitlement: the serial is stored and submission stays allowed.
                        // The taller label (85 vs 58) shows warning text in the warning colour.
                        // ValidSerialNo is not changed here.
                        if (!string.IsNullOrEmpty(chatpageViewModel.EntitlementType) && chatpageViewModel.EntitlementType.Equals(singleEntitlement, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userInfo.product_serialnumber = this.ProductSerialNo.Text.Trim();
                            this.ProductSerialNoError.HeightRequest = 85;
                            this.ProductSerialNoError.TextColor = Color.FromHex(this.SerialWarningTextColor);
                            this.ProductSerialNoError.Text = AppResources.SerialNoWarningText;
                            this.SubmitButton.IsEnabled = true;
                            this.SetSubmitButtonBackgroundColor();
                            chatpageViewModel.UpdateValidationSnackBar(false);
                        }
                        else
                        {
                            // Any other entitlement, including an empty one, blocks submission,
                            // shows a red error and raises the snackbar.
                            this.SubmitButton.IsEnabled = false;
                            this.SetSubmitButtonBackgroundColor();
                            this.ProductSerialNoError.HeightRequest = 58;
                            this.ProductSerialNoError.TextColor = Color.Red;
                            this.ProductSerialNoError.Text = AppResources.InvalidProdSerialTxt;
                            chatpageViewModel.UpdateValidationSnackBar(true);
                            ValidSerialNo = false;
                        }
                    }
                    else
                    {
                        // Recognised serial: the error is hidden, the value is stored, the flag is
                        // set and submission is enabled.
                        this.ProductSerialNoError.IsVisible = false;
                        userInfo.product_serialnumber = this.ProductSerialNo.Text.Trim();
                        ValidSerialNo = true;
                        this.SubmitButton.IsEnabled = true;
                        this.SetSubmitButtonBackgroundColor();
                        chatpageViewModel.UpdateValidationSnackBar(false);
                    }
                }
                else
                {
                    this.ProductSerialNoError.IsVisible = true;
                    this.ProductSerialNoError.HeightRequest = 58;
                    this.ProductSerialNoError.TextColor = Color.Red;
                    this.ProductSerialNoError.Text = AppResources.ProductSerialErrorTxt;
                    ValidSerialNo = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The exception is logged and swallowed, so the UI keeps whatever state it had
                // reached before the failure.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Method", "ValidateProductSrlInSNow()" } });
            }

        }

        async Task GetUserInfo()
        {
            try
            {
                var response = await App.Container.Resolve<IUserInfo>().GetUserInfo(string.Empty);

                // A null response leaves the form untouched and shows no error.
                if (response != null)
                {
                    var userinforesponse = JsonConvert.DeserializeObject<UserData>(response);

                    // Only the first record is used. A missing or empty data list falls back to
                    // GetUserInfoData.
                    if (userinforesponse != null && userinforesponse.data?.Count > 0)
                    {
                        UserName.Text = ReturnUserName(userinforesponse.data[0].username);
                        PhoneNumber.Text = userinforesponse.data[0].phone_number;
                        EmailId.Text = userinforesponse.data[0].email_address;
                        ProductSerialNo.Text = userinforesponse.data[0].product_serialnumber;
                        ModelNo.Text = userinforesponse.data[0].product_model;
                        ProblemStatement.Text = userinforesponse.data[0].problem_statement;
                        userInfo.firstname = userinforesponse.data[0].firstname;
                        userInfo.lastname = userinforesponse.data[0].lastname;
                        userInfo.username = userinforesponse.data[0].username;
                    }
                    else
                        GetUserInfoData();

                    // Runs after either branch. Once an email is present, from the response or the
                    // fallback, the name and email fields are locked and greyed.
                    if (!string.IsNullOrEmpty(EmailId.Text))
                    {
                        UserName.IsEnabled = false;
                        EmailId.IsEnabled = false;
                        UserName.BackgroundColor = EmailId.BackgroundColor = Color.Silver;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the serial check, a failure here is also shown to the user through the
                // ChatPageViewModel's generic error.
                Crashes.TrackError(ex);
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }
        }
    }
}
