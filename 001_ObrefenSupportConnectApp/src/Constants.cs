/*
 * Holds shared static state next to a few fixed values; the settable properties are shared by all
 * callers, so the last assignment wins.
 */
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp
{
    public class Constants
    {
        public static string ChannelId { get; set; } = "";
        public static readonly string UserLevelSettings = "UserLevelSettings";

        /// <summary>
        /// Read from AppResources once, when the type is first initialized, so a later culture
        /// change is not picked up unless this is reassigned.
        /// </summary>
        public static string GuestName { get; set; } = AppResources.Guest;
        public static bool InChatScreen { get; set; } = false;
        public static string AWTTaskQueueSid { get; set; } = "";
        public static bool IsImageView { get; set; } = false;
        public static string ImageViewPath { get; set; } = "";
        public static string FeedbackChannel = "VA";
    }
}
