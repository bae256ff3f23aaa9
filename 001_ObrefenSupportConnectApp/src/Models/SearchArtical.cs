/*
 * Holds one action: a label, a header and a URL string.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class SearchArtical
    {
        public string ActionLabel { get; set; }
        public string ActionHeader { get; set; }
        public string ActionUrl { get; set; }
    }
}
