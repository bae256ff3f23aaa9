namespace Obrefen.Support.ConnectApp.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrefen.Support.ConnectApp.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string HomeMenu {
            get {
                return ResourceManager.GetString("HomeMenu", resourceCulture);
            }
        }
        
        internal static string PreferencesMenu {
            get {
                return ResourceManager.GetString("PreferencesMenu", resourceCulture);
            }
        }
        
        internal static string HowtoUseMenu {
            get {
                return ResourceManager.GetString("HowtoUseMenu", resourceCulture);
            }
        }
        
        internal static string AboutMenu {
            get {
                return ResourceManager.GetString("AboutMenu", resourceCulture);
            }
        }
        
        internal static string LogoutMenu {
            get {
                return ResourceManager.GetString("LogoutMenu", resourceCulture);
            }
        }
        
        internal static string LoginMenu {
            get {
                return ResourceManager.GetString("LoginMenu", resourceCulture);
            }
        }
        
        internal static string Guest {
            get {
                return ResourceManager.GetString("Guest", resourceCulture);
            }
        }
        
        internal static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }
        
        internal static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        internal static string LoginBtnText {
            get {
                return ResourceManager.GetString("LoginBtnText", resourceCulture);
            }
        }
        
        internal static string GuestBtnText {
            get {
                return ResourceManager.GetString("GuestBtnText", resourceCulture);
            }
        }
        
        internal static string SearchText {
            get {
                return ResourceManager.GetString("SearchText", resourceCulture);
            }
        }
        
        internal static string HomeScreenEmptyTextBoxMessage {
            get {
                return ResourceManager.GetString("HomeScreenEmptyTextBoxMessage", resourceCulture);
            }
        }
        
        internal static string AlertTitle {
            get {
                return ResourceManager.GetString("AlertTitle", resourceCulture);
            }
        }
        
        internal static string HelloText {
            get {
                return ResourceManager.GetString("HelloText", resourceCulture);
            }
        }
        
        internal static string VirtualAgentMessage {
            get {
                return ResourceManager.GetString("VirtualAgentMessage", resourceCulture);
            }
        }
        
        internal static string NoInternet {
            get {
                return ResourceManager.GetString("NoInternet", resourceCulture);
            }
        }
        
        internal static string NoInternetMessage {
            get {
                return ResourceManager.GetString("NoInternetMessage", resourceCulture);
            }
        }
        
        internal static string Legal {
            get {
                return ResourceManager.GetString("Legal", resourceCulture);
            }
        }
        
        internal static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        internal static string HowToUseTitle {
            get {
                return ResourceManager.GetString("HowToUseTitle", resourceCulture);
            }
        }
        
        internal static string GetAnswersFastTitle {
            get {
                return ResourceManager.GetString("GetAnswersFastTitle", resourceCulture);
            }
        }
        
        internal static string GetAnswersFastMessage {
            get {
                return ResourceManager.GetString("GetAnswersFastMessage", resourceCulture);
            }
        }
        
        internal static string SelfHelpSolutionsTitle {
            get {
                return ResourceManager.GetString("SelfHelpSolutionsTitle", resourceCulture);
            }
        }
        
        internal static string SelfHelpSolutionsMessage {
            get {
                return ResourceManager.GetString("SelfHelpSolutionsMessage", resourceCulture);
            }
        }
        
        internal static string VisuallyDiagnoseTitle {
            get {
                return ResourceManager.GetString("VisuallyDiagnoseTitle", resourceCulture);
            }
        }
        
        internal static string VisuallyDiagnoseMessage {
            get {
                return ResourceManager.GetString("VisuallyDiagnoseMessage", resourceCulture);
            }
        }
        
        internal static string HelpUsHelpYouTitle {
            get {
                return ResourceManager.GetString("HelpUsHelpYouTitle", resourceCulture);
            }
        }
        
        internal static string HelpUsHelpYouMessage {
            get {
                return ResourceManager.GetString("HelpUsHelpYouMessage", resourceCulture);
            }
        }
        
        internal static string AccessLiveSupportTitle {
            get {
                return ResourceManager.GetString("AccessLiveSupportTitle", resourceCulture);
            }
        }
        
        internal static string AccessLiveSupportMessage {
            get {
                return ResourceManager.GetString("AccessLiveSupportMessage", resourceCulture);
            }
        }
        
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        internal static string LanguageLbl {
            get {
                return ResourceManager.GetString("LanguageLbl", resourceCulture);
            }
        }
        
        internal static string DateFormatLbl {
            get {
                return ResourceManager.GetString("DateFormatLbl", resourceCulture);
            }
        }
        
        internal static string PreferencesTitle {
            get {
                return ResourceManager.GetString("PreferencesTitle", resourceCulture);
            }
        }
        
        internal static string NextBtn {
            get {
                return ResourceManager.GetString("NextBtn", resourceCulture);
            }
        }
        
        internal static string FirstTimeTitle {
            get {
                return ResourceManager.GetString("FirstTimeTitle", resourceCulture);
            }
        }
        
        internal static string CountryLbl {
            get {
                return ResourceManager.GetString("CountryLbl", resourceCulture);
            }
        }
        
        internal static string LanguageHA {
            get {
                return ResourceManager.GetString("LanguageHA", resourceCulture);
            }
        }
        
        internal static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        internal static string ChatPageTitle {
            get {
                return ResourceManager.GetString("ChatPageTitle", resourceCulture);
            }
        }
        
        internal static string AgentConfMessage {
            get {
                return ResourceManager.GetString("AgentConfMessage", resourceCulture);
            }
        }
        
        internal static string AgentAudioConfMessage {
            get {
                return ResourceManager.GetString("AgentAudioConfMessage", resourceCulture);
            }
        }
        
        internal static string ConfAccept {
            get {
                return ResourceManager.GetString("ConfAccept", resourceCulture);
            }
        }
        
        internal static string ConfDecline {
            get {
                return ResourceManager.GetString("ConfDecline", resourceCulture);
            }
        }
        
        internal static string NameLblTxt {
            get {
                return ResourceManager.GetString("NameLblTxt", resourceCulture);
            }
        }
        
        internal static string PhoneNumLblTxt {
            get {
                return ResourceManager.GetString("PhoneNumLblTxt", resourceCulture);
            }
        }
        
        internal static string EmailLblTxt {
            get {
                return ResourceManager.GetString("EmailLblTxt", resourceCulture);
            }
        }
        
        internal static string SerialNumLblTxt {
            get {
                return ResourceManager.GetString("SerialNumLblTxt", resourceCulture);
            }
        }
        
        internal static string FindSerialNumLblTxt {
            get {
                return ResourceManager.GetString("FindSerialNumLblTxt", resourceCulture);
            }
        }
        
        internal static string ModelNumLblTxt {
            get {
                return ResourceManager.GetString("ModelNumLblTxt", resourceCulture);
            }
        }
        
        internal static string ProbStatementLblTxt {
            get {
                return ResourceManager.GetString("ProbStatementLblTxt", resourceCulture);
            }
        }
        
        internal static string SendBtnTxt {
            get {
                return ResourceManager.GetString("SendBtnTxt", resourceCulture);
            }
        }
        
        internal static string RequiredTxt {
            get {
                return ResourceManager.GetString("RequiredTxt", resourceCulture);
            }
        }
        
        internal static string ValidName {
            get {
                return ResourceManager.GetString("ValidName", resourceCulture);
            }
        }
        
        internal static string InvalidPhoneTxt {
            get {
                return ResourceManager.GetString("InvalidPhoneTxt", resourceCulture);
            }
        }
        
        internal static string InvalidEmailTxt {
            get {
                return ResourceManager.GetString("InvalidEmailTxt", resourceCulture);
            }
        }
        
        internal static string ProductSerialErrorTxt {
            get {
                return ResourceManager.GetString("ProductSerialErrorTxt", resourceCulture);
            }
        }
        
        internal static string ValidProdSerialTxt {
            get {
                return ResourceManager.GetString("ValidProdSerialTxt", resourceCulture);
            }
        }
        
        internal static string ModelNumErrorTxt {
            get {
                return ResourceManager.GetString("ModelNumErrorTxt", resourceCulture);
            }
        }
        
        internal static string ValidModelNumTxt {
            get {
                return ResourceManager.GetString("ValidModelNumTxt", resourceCulture);
            }
        }
        
        internal static string ProbStmErrorTxt {
            get {
                return ResourceManager.GetString("ProbStmErrorTxt", resourceCulture);
            }
        }
        
        internal static string InvalidProdSerialTxt {
            get {
                return ResourceManager.GetString("InvalidProdSerialTxt", resourceCulture);
            }
        }
        
        internal static string MinuteText {
            get {
                return ResourceManager.GetString("MinuteText", resourceCulture);
            }
        }
        
        internal static string SecondsText {
            get {
                return ResourceManager.GetString("SecondsText", resourceCulture);
            }
        }
        
        internal static string SerialNoWarningText {
            get {
                return ResourceManager.GetString("SerialNoWarningText", resourceCulture);
            }
        }
        
        internal static string ThankYouText {
            get {
                return ResourceManager.GetString("ThankYouText", resourceCulture);
            }
        }
        
        internal static string RatingText {
            get {
                return ResourceManager.GetString("RatingText", resourceCulture);
            }
        }
        
        internal static string CheckBoxText {
            get {
                return ResourceManager.GetString("CheckBoxText", resourceCulture);
            }
        }
        
        internal static string SkipText {
            get {
                return ResourceManager.GetString("SkipText", resourceCulture);
            }
        }
        
        internal static string SubmitText {
            get {
                return ResourceManager.GetString("SubmitText", resourceCulture);
            }
        }
        
        internal static string SubmitPlaceholderText {
            get {
                return ResourceManager.GetString("SubmitPlaceholderText", resourceCulture);
            }
        }
        
        internal static string HowToFindText {
            get {
                return ResourceManager.GetString("HowToFindText", resourceCulture);
            }
        }
        
        internal static string SerialNumberLongText {
            get {
                return ResourceManager.GetString("SerialNumberLongText", resourceCulture);
            }
        }
        
        internal static string SerialNumberButtonText {
            get {
                return ResourceManager.GetString("SerialNumberButtonText", resourceCulture);
            }
        }
        
        internal static string SnackBarErrorMessage {
            get {
                return ResourceManager.GetString("SnackBarErrorMessage", resourceCulture);
            }
        }
        
        internal static string ConnectToLiveAgentLoaderMessage {
            get {
                return ResourceManager.GetString("ConnectToLiveAgentLoaderMessage", resourceCulture);
            }
        }
        
        internal static string ConnectToLiveAgentMessage {
            get {
                return ResourceManager.GetString("ConnectToLiveAgentMessage", resourceCulture);
            }
        }
        
        internal static string TermsOfUseLegalTextAndroid {
            get {
                return ResourceManager.GetString("TermsOfUseLegalTextAndroid", resourceCulture);
            }
        }
        
        internal static string TermsOfUseLegalTextiOS {
            get {
                return ResourceManager.GetString("TermsOfUseLegalTextiOS", resourceCulture);
            }
        }
        
        internal static string ChatAlertTitle {
            get {
                return ResourceManager.GetString("ChatAlertTitle", resourceCulture);
            }
        }
        
        internal static string ChatAlertMessage {
            get {
                return ResourceManager.GetString("ChatAlertMessage", resourceCulture);
            }
        }
        
        internal static string ChatAlertYesTxt {
            get {
                return ResourceManager.GetString("ChatAlertYesTxt", resourceCulture);
            }
        }
        
        internal static string ChatAlertNoTxt {
            get {
                return ResourceManager.GetString("ChatAlertNoTxt", resourceCulture);
            }
        }
        
        internal static string StartOverTitle {
            get {
                return ResourceManager.GetString("StartOverTitle", resourceCulture);
            }
        }
        
        internal static string TransferAgentTitle {
            get {
                return ResourceManager.GetString("TransferAgentTitle", resourceCulture);
            }
        }
        
        internal static string ProductSuggestionsPrompt {
            get {
                return ResourceManager.GetString("ProductSuggestionsPrompt", resourceCulture);
            }
        }
        
        internal static string Documents {
            get {
                return ResourceManager.GetString("Documents", resourceCulture);
            }
        }
        
        internal static string Photo {
            get {
                return ResourceManager.GetString("Photo", resourceCulture);
            }
        }
        
        internal static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }
        
        internal static string ChooseImage {
            get {
                return ResourceManager.GetString("ChooseImage", resourceCulture);
            }
        }
        
        internal static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string ProductNotPicked {
            get {
                return ResourceManager.GetString("ProductNotPicked", resourceCulture);
            }
        }
        
        internal static string ValueNotSubmitted {
            get {
                return ResourceManager.GetString("ValueNotSubmitted", resourceCulture);
            }
        }
        
        internal static string SessionTimeoutTitle {
            get {
                return ResourceManager.GetString("SessionTimeoutTitle", resourceCulture);
            }
        }
        
        internal static string SessionTimeoutDescription {
            get {
                return ResourceManager.GetString("SessionTimeoutDescription", resourceCulture);
            }
        }
        
        internal static string GenericErrorAlertTitle {
            get {
                return ResourceManager.GetString("GenericErrorAlertTitle", resourceCulture);
            }
        }
        
        internal static string GenericErrorDescription {
            get {
                return ResourceManager.GetString("GenericErrorDescription", resourceCulture);
            }
        }
        
        internal static string OkButtonTitle {
            get {
                return ResourceManager.GetString("OkButtonTitle", resourceCulture);
            }
        }
        
        internal static string InitializingSession {
            get {
                return ResourceManager.GetString("InitializingSession", resourceCulture);
            }
        }
        
        internal static string Validating {
            get {
                return ResourceManager.GetString("Validating", resourceCulture);
            }
        }
        
        internal static string VideoCallProgressWithoutDot {
            get {
                return ResourceManager.GetString("VideoCallProgressWithoutDot", resourceCulture);
            }
        }
        
        internal static string VideoCallProgressWithDot {
            get {
                return ResourceManager.GetString("VideoCallProgressWithDot", resourceCulture);
            }
        }
        
        internal static string AudioCallProgressWithoutDot {
            get {
                return ResourceManager.GetString("AudioCallProgressWithoutDot", resourceCulture);
            }
        }
        
        internal static string AudioCallProgressWithDot {
            get {
                return ResourceManager.GetString("AudioCallProgressWithDot", resourceCulture);
            }
        }
        
        internal static string TopArticlesTitle {
            get {
                return ResourceManager.GetString("TopArticlesTitle", resourceCulture);
            }
        }
        
        internal static string VideoCallPopupHeadingCustomer {
            get {
                return ResourceManager.GetString("VideoCallPopupHeadingCustomer", resourceCulture);
            }
        }
        
        internal static string VideoCallPopupHeadingAgent {
            get {
                return ResourceManager.GetString("VideoCallPopupHeadingAgent", resourceCulture);
            }
        }
        
        internal static string VideoCallPopupNoteCustomer {
            get {
                return ResourceManager.GetString("VideoCallPopupNoteCustomer", resourceCulture);
            }
        }
        
        internal static string VideoCallPopupNoteAgent {
            get {
                return ResourceManager.GetString("VideoCallPopupNoteAgent", resourceCulture);
            }
        }
        
        internal static string ContinueText {
            get {
                return ResourceManager.GetString("ContinueText", resourceCulture);
            }
        }
        
        internal static string YesText {
            get {
                return ResourceManager.GetString("YesText", resourceCulture);
            }
        }
        
        internal static string NoText {
            get {
                return ResourceManager.GetString("NoText", resourceCulture);
            }
        }
        
        internal static string AudioCallHeading {
            get {
                return ResourceManager.GetString("AudioCallHeading", resourceCulture);
            }
        }
        
        internal static string AudioCallCheckBoxText {
            get {
                return ResourceManager.GetString("AudioCallCheckBoxText", resourceCulture);
            }
        }
        
        internal static string AudioVideoEndedMessage {
            get {
                return ResourceManager.GetString("AudioVideoEndedMessage", resourceCulture);
            }
        }
        
        internal static string FormSubmitted {
            get {
                return ResourceManager.GetString("FormSubmitted", resourceCulture);
            }
        }
        
        internal static string EmptyRoutingCodeError {
            get {
                return ResourceManager.GetString("EmptyRoutingCodeError", resourceCulture);
            }
        }
        
        internal static string InvalidRoutingCodeError {
            get {
                return ResourceManager.GetString("InvalidRoutingCodeError", resourceCulture);
            }
        }
        
        internal static string RoutingCodeInfoIconText {
            get {
                return ResourceManager.GetString("RoutingCodeInfoIconText", resourceCulture);
            }
        }
        
        internal static string ApplyBtnText {
            get {
                return ResourceManager.GetString("ApplyBtnText", resourceCulture);
            }
        }
        
        internal static string EditBtnText {
            get {
                return ResourceManager.GetString("EditBtnText", resourceCulture);
            }
        }
        
        internal static string RoutingCodeLabelText {
            get {
                return ResourceManager.GetString("RoutingCodeLabelText", resourceCulture);
            }
        }
        
        internal static string RoutingCodeCheckBoxText {
            get {
                return ResourceManager.GetString("RoutingCodeCheckBoxText", resourceCulture);
            }
        }
    }
}
