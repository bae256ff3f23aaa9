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
