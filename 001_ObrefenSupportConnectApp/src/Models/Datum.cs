/*
 * Holds one language's greeting prompt, a From value and its DecisionTreeList entries.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Models
{
    public class Datum
    {
        public string language { get; set; }
        public string greeting_prompt { get; set; }
        public string From { get; set; }
        public List<DecisionTreeList> DecisionTreeList { get; set; }
    }
}
