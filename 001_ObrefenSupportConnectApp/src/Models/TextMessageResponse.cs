namespace Obrefen.Support.ConnectApp.Models
{
    using Newtonsoft.Json;
    using Obrefen.Support.ConnectApp.Interface;
    using Obrefen.Support.ConnectApp.Services.Helpers;

    /// <summary>
    /// Contains a message with lot of details.
    /// </summary>
    public class TextMessageResponse : IAgentResponse
    {
        /// <summary>
        /// Contains response details such as action type etc.
        /// </summary>
        private readonly MessageResponse response;
        /// <summary>
        /// Gets or sets a value determining whether the text box should be displayed or not
        /// </summary>
        public bool ShowTextBox { get; set; }

        /// <summary>
        /// Copied from CustomTextBox in Create; false when it is missing.
        /// </summary>
        public bool AutoPopulate { get; set; }
        /// <summary>
        /// Gets or sets a value determining position of the message
        /// </summary>
        public MessageSequence MessageSequencePosition { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextMessageResponse"/> class.
        /// </summary>
        /// <param name="messageResponse">Gets the data</param>
        public TextMessageResponse(MessageResponse messageResponse)
        {
            // The response must not be null: From, MessageType and Create read it without a null
            // check.
            this.response = messageResponse;
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets a value indicating from where this response comes from.
        /// </summary>
        public string From => this.response.From;

        /// <summary>
        /// Gets a value indicating message type.
        /// </summary>
        public ResponseType MessageType => HelperApi.GetResponseType(this.response.Payload.Type);

        /// <summary>
        /// This will prepare the list of messages to be displayed. MessageResponse gives all the details including video, image etc.
        /// By executing this method we will get a list of messages containing only text.
        /// </summary>
        public void Create()
        {
            // Actions is a list of lists; a null Payload or Actions throws here.
            foreach (var actions in response.Payload.Actions)
            {
                foreach (var action in actions)
                {
                    // Only text and transfer_info actions add to Text; every other type is
                    // skipped.
                    switch (HelperApi.GetResponseType(action.ActionType))
                    {
                        case ResponseType.transfer_info:
                        case ResponseType.text:
                            // Joins labels with a newline, e.g. "Hi" then "Pick one" gives
                            // "Hi\nPick one". Calling Create twice appends to the earlier Text.
                            if (!string.IsNullOrEmpty(this.Text))
                            {
                                this.Text += "\n";
                            }

                            this.Text += action.ActionLabel;
                            break;
                    }
                }
            }

            // A missing CustomTextBox hides the text box.
            this.ShowTextBox = this.response?.CustomTextBox?.ShowTextboxName ?? false;
            this.AutoPopulate = this.response?.CustomTextBox?.AutoPopulate ?? false;
        }
    }
}
