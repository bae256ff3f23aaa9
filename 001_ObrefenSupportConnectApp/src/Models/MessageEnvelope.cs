/*
 * Holds a message envelope: type, payload and sender, all as strings; nested payload content stays
 * as raw text.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class MessageEnvelope
    {
        public string type { set; get; }

        public string payload { set; get; }

        public string from { set; get; }
    }
}
