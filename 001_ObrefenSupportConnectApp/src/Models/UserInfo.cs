/*
 * Holds user and session details for chat setup and the shapes of related responses. UserInfo uses
 * snake_case and camelCase property names with no JsonProperty attributes, so each name is its own
 * JSON key. UserData wraps a list of UserInfo. UserInfoRes maps the data key to a UserInfoQueueId,
 * which holds the queue and task ids, the acceptance-time and localized messages, channel flags
 * and queue-position flags. AWTInfo pairs a task queue id with a language code, a message type and
 * a task id.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Models
{
    public class UserInfo
    {
        public string device { get; set; }

        /// <summary>
        /// The name session_id is also its JSON key, so renaming the property changes the payload.
        /// </summary>
        public string session_id { get; set; }

        public string username { get; set; }
        
        public string firstname { get; set; }

        public string lastname { get; set; }

        public string cust_country { get; set; }

        public string interaction_language { get; set; }

        public string email_address { get; set; }

        public string product_name { get; set; }

        public string phone_number { get; set; }

        public string product_serialnumber { get; set; }

        public string product_model { get; set; }

        public string problem_statement { get; set; }
        public string customer_info_id { get; set; }
        
        public string entry_channel { get; set; }
        
        /// <summary>
        /// Declared as a string, not a bool, so any flag value is sent as text.
        /// </summary>
        public string send_customer_info { get; set; }
        public string platform { get; set; }

        public string deviceModel { get; set; }

        public string manufacturer { get; set; }

        public string osLanguage { get; set; }

        public string osCountry { get; set; }

        /// <summary>
        /// Two separate fields: overrideVal and source_override. Callers fill each one themselves.
        /// </summary>
        public string overrideVal { get; set; }

        public string queue_name { get; set; }

        public string va_language { get; set; }

        public string source_override { get; set; }
    }

    /// <summary>
    /// Wraps the users under a data key that matches the property name.
    /// </summary>
    public class UserData
    {
        public List<UserInfo> data { get; set; }
    }
    /// <summary>
    /// Success is a string here, not a bool, so compare it as text.
    /// </summary>
    public class UserInfoRes
    {
        [Newtonsoft.Json.JsonProperty("data")]
        public UserInfoQueueId UserInfoQueueId { get; set; }

        [Newtonsoft.Json.JsonProperty("success")]
        public string Success { get; set; }
    }

    /// <summary>
    /// The ids and messages use exact JsonProperty keys, such as taskQueueSID and HOOMessage.
    /// </summary>
    public class UserInfoQueueId
    {
        [Newtonsoft.Json.JsonProperty("taskQueueSID")]
        public string TaskQueueSID { get; set; }

        [Newtonsoft.Json.JsonProperty("localized_avg_task_acceptance_time")]
        public string LocalizedAcceptanceTime { get; set; }

        /// <summary>
        /// EnableVideo, EnableAudio and EnableText are strings, while the Show flags below are
        /// bools that stay false when absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableVideo")]
        public string EnableVideo { get; set; }

        [Newtonsoft.Json.JsonProperty("enableAudio")]
        public string EnableAudio { get; set; }

        [Newtonsoft.Json.JsonProperty("enableText")]
        public string EnableText { get; set; }

        [Newtonsoft.Json.JsonProperty("HOOMessage")]
        public string HOOMessage { get; set; }

        [Newtonsoft.Json.JsonProperty("localizedMessage")]
        public string LocalizedMessage { get; set; }

        [Newtonsoft.Json.JsonProperty("taskSID")]
        public string TaskSID { get; set; }

        [Newtonsoft.Json.JsonProperty("showHV")]
        public bool ShowHV { get; set; }

        [Newtonsoft.Json.JsonProperty("showEWT")]
        public bool ShowEWT { get; set; }
        [Newtonsoft.Json.JsonProperty("showNoInQueue")]
        public bool ShowNoInQueue { get; set; }

        /// <summary>
        /// Queue position arrives as a string; any numeric use needs parsing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("no_in_queue")]
        public string NoInQueue { get; set; }
    }

    /// <summary>
    /// Keys here are snake_case except taskSID, which matches the key used in UserInfoQueueId.
    /// </summary>
    public class AWTInfo
    {
        [Newtonsoft.Json.JsonProperty("taskqueue_sid")]
        public string TaskQueueSID { get; set; }

        [Newtonsoft.Json.JsonProperty("language_code")]
        public string LanguageCode { get; set; }

        [Newtonsoft.Json.JsonProperty("message_type")]
        public string MessageType { get; set; }

        [Newtonsoft.Json.JsonProperty("taskSID")]
        public string TaskSID { get; set; }
    }
}
