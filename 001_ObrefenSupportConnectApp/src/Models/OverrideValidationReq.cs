/*
 * Request and response shapes for an override check. The request sends the text under
 * override_parameter. The response maps mobileOverrideCheck to a bool and returns a source
 * override string.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class OverrideValidationReq
    {
        [JsonProperty("override_parameter")]
        public string OverrideText { get; set; }
    }

    public class OverrideValidationResp
    {
        [JsonProperty("mobileOverrideCheck")]
        public bool IsOverrideValid { get; set; }

        [JsonProperty("sourceOverrideVal")]
        public string SourceOverrideString { get; set; }
    }
}
