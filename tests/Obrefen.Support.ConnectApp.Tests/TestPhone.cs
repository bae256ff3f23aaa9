using System;
using System.Linq;
using Autofac;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Tests
{
    /// <summary>
    /// A new phone with the app started on it, as the host starts it, and its screen.
    /// </summary>
    public class TestPhone
    {
        public TestPhone(bool tablet = false)
        {
            Phone = new Phone(tablet);
            Phone.Loop.Settle();
            Screen = new Screen(Phone);
        }

        public Phone Phone { get; }

        public Screen Screen { get; }

        public string Run(params string[] commands)
        {
            string said = null;
            foreach (var command in commands)
            {
                said = Screen.Run(command);
            }
            return said;
        }

        public string Show() => Screen.Show();

        public T Read<T>(Func<T> read) => Phone.Loop.Invoke(read);

        public ChatPageViewModel Chat => Read(() => App.Container.Resolve<ChatPageViewModel>());

        /// <summary>
        /// The chat's messages, oldest first.
        /// </summary>
        public ChatMessage[] Messages() => Read(() => Chat.Messages.Reverse().ToArray());

        /// <summary>
        /// The body of the last message on the app's chat channel.
        /// </summary>
        public string LastOnChannel() => Com.Twilio.Chat.ChatService.MessagesOf(Com.Twilio.Chat.ChatService.LastChannelSid).LastOrDefault()?.MessageBody;

        public const string Form = "agent {\"payload\":{\"type\":\"form\",\"actions\":[[{\"actionType\":\"text\",\"actionToResponse\":\"Please fill in the form.\"}]]},\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\"CUSTOM}";

        /// <summary>
        /// Fills the live-agent form on screen with good values.
        /// </summary>
        public void FillTheForm(string serial = "PP3100777")
        {
            Run("type UserName Ana Ruiz", "type PhoneNumber 555 0100 123", "type EmailId ana.ruiz@example.com", "type ProductSerialNo " + serial,
                "tap ModelNo", "write SearchContent Obrefen P", "tap Obrefen PrintPro 3100", "type ProblemStatement The printer jams");
        }

        /// <summary>
        /// A guest who sent the live-agent form, with the agent Jane on the channel.
        /// </summary>
        public static TestPhone WithALiveAgent()
        {
            var phone = AsGuest();
            phone.Run("tap Talk to a live agent", Form.Replace("CUSTOM", ""));
            phone.FillTheForm();
            phone.Run("tap SubmitButton", "agent join Jane");
            return phone;
        }

        /// <summary>
        /// Past the first screens as a guest, on the main page.
        /// </summary>
        public static TestPhone AsGuest()
        {
            var phone = new TestPhone();
            phone.Run("tap Next", "tap Continue as a Guest");
            return phone;
        }
    }
}
