using System;
using Obrefen.Support.ConnectApp.Host;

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
