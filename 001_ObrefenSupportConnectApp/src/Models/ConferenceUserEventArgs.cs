/*
 * Event data that carries one integer user count for conference events.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class ConferenceUserEventArgs : System.EventArgs
    {
        public int UserCount { get; set; }
    }
}
