/*
 * Holds the app's settings as filled by ConfigrationManager.ReloadConfig, which reads an embedded
 * JSON resource chosen by build environment and deserializes it here with Json.NET. No property
 * has a JsonProperty attribute, so each JSON key must match a property name, case aside; a key
 * that is missing leaves its property null.
 */
namespace Obrefen.Support.ConnectApp
{
    public class AppConfig
    {
        public string ApiKey { get; set; }
        /// <summary>
        /// The timeout values, like the other settings, are kept as strings, so any consumer has to
        /// parse them; their unit is not fixed by this class.
        /// </summary>
        public string SessionTimeOut { get; set; }
        public string HttpsRequestTimeOut { get; set; }
        public string AudioOverVideo { get; set; }
        public string ClientVConfRoonName { get; set; }
        public string ClientAudioConfId { get; set; }
        public string PreferredLanguage { get; set; }
        public string PreferredCountry { get; set; }
        public string DateFormat { get; set; }
        public string TwilioSessionUrl { get; set; }
        public string HomePageDesicionTreesUrl { get; set; }
        public string ProductInfoUrl { get; set; }
        public string SessionTimeoutUrl { get; set; }
        public string TokenAuthUrl { get; set; }
        public string SecureTokenAuthUrl { get; set; }
        public string CustomerDataUrl { get; set; }
        public string CustomerFeedbackUrl { get; set; }
        public string TaskQueueStatusUrl { get; set; }
        public string TaskQueueStatusNewUrl { get; set; }
        public string SerialNumberValidationUrl { get; set; }
        public string OverrideTextValidationUrl { get; set; }
        public string AuthToken { get; set; }
        public string BotTokenGenerationUrl { get; set; }
        public string BotAuthToken { get; set; }
        public string CoveoAnalyticsUrl { get; set; }
        public string CoveoAnalyticsApiKey { get; set; }
        /// <summary>
        /// Filled from a nested JSON object under this key; stays null if the resource has no such
        /// object.
        /// </summary>
        public ForgerockConfiguration  ForgerockConfig{ get; set; }
        public B2CConfiguration B2CConfig { get; set; }

    }
}
