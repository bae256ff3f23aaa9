/*
 * Request and response shapes for a product serial check. The request sends the serial under
 * product_serialnumber. The response returns a message, an integer status code and a bool success
 * flag.
 */
using Newtonsoft.Json;

namespace Obrefen.Support.ConnectApp.Models
{
    public class ProductSrlValidationReq
    {
        [JsonProperty("product_serialnumber")]
        public string ProdSerialNo { get; set; }
    }

    public class ProductSrlValidationResp
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
