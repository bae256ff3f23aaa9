/*
 * Kinds of chat response content, from text and buttons to galleries, forms and declines.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum ResponseType
    {
        /// <summary>
        /// Because invalid is the first member, it is the value of any ResponseType that has not
        /// been assigned.
        /// </summary>
        invalid,
        text,
        message,
        pick_list,
        article,
        text_msg,
        text_and_button,
        text_as_btn,
        image_gallery,
        article_list,
        form,
        ShowFeedback,
        transfer_info,
        audioDecline,
        videoDecline,
        periodic_whisper_message
    }
}
