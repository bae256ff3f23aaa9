/*
 * Holds a response envelope: message text, integer status code, success flag and a list of Datum
 * entries.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Models
{
    public class AdminDecisionTree
    {
        public string message { get; set; }
        public int statusCode { get; set; }
        public bool success { get; set; }
        public List<Datum> data { get; set; }
    }
}
