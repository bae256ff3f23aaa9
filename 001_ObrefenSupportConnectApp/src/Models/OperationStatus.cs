namespace Obrefen.Support.ConnectApp.Models
{
    /// <summary>
    /// Reported through the chat callbacks.
    /// </summary>
    public enum OperationStatus
    {
        Success,
        Failed,
        ChannelCreated,
        ChannelCreationFailed,
        MessageSent,
        MessageDeliveryFailed,
        UserAdded,
        StatusUpdate,

        // The names the platform chat managers report, each the status it means.
        GenericMessage = StatusUpdate,
        SessionRequestException = Failed,
        CreateChatChannelSuccess = ChannelCreated,
        CreateChatChannelError = ChannelCreationFailed,
        AddConferenceUserSuccess = UserAdded,
        SendMessageSuccess = MessageSent,
        SendMessageError = MessageDeliveryFailed
    }
}
