/*
 * Pairs a language with an observable collection of key/value decision tree details, which raises
 * change notifications when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace Obrefen.Support.ConnectApp.Models
{
    public class DecisionTree
    {
        public string language { get; set; }
        public ObservableCollection<DecisionTreeDetails> DecisionTreeList  { get; set; }
    }
}
