/*
 * Event data that carries one deserialized MessageResponse.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class MessageReceivedEventArgs : System.EventArgs
    {
        public MessageResponse Message { get; set; }
    }
}
