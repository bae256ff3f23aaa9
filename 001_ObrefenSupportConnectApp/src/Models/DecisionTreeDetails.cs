/*
 * Holds one decision tree key and its value, both plain strings.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class DecisionTreeDetails
    {
        public string DecisionTreeKey { get; set; }
        public string DecisionTreeValue { get; set; }
    }
}
