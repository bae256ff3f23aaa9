/*
 * Minimal Twilio session contract: a session token, an initialized flag and a close call.
 */
namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ITwilioChat
    {
        string SessionToken { get; set; }
        bool IsSessionInitialized { get; }
        void CloseSession();
    }
}
