/*
 * Holds one decision tree entry: integer id, key, value, an optional pick_details number and a
 * list of untyped picklist details.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Models
{
    public class DecisionTreeList
    {
        public int id { get; set; }
        public string DecisionTreeKey { get; set; }
        public string DecisionTreeValue { get; set; }
        /// <summary>
        /// Nullable, so an absent value stays null instead of becoming 0.
        /// </summary>
        public int? pick_details { get; set; }
        public List<object> picklistDetails { get; set; }
    }
}
