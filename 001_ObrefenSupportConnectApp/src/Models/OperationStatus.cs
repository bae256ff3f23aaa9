/*
 * Outcome codes that ITwilioMessage callbacks receive, covering channel creation, message
 * delivery, user addition and status updates.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum OperationStatus
    {
        Success,
        Failed,
        ChannelCreated,
        ChannelCreationFailed,
        MessageSent,
        MessageDeliveryFailed,
        UserAdded,
        StatusUpdate
    }
}
