/*
 * Event data that carries a UserInfoRes response together with a model number string.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class LiveAgentStatusEventArgs : System.EventArgs
    {
        public UserInfoRes UserInfoRes { get; set; }

        public string ModelNoValue { get; set; }
    }
}
