/*
 * Drives the app on a simulated phone from typed command lines, printing the screen after each;
 * "--server-only" runs just the backend.
 */
using System;
using System.Linq;

namespace Obrefen.Support.ConnectApp.Host
{
    /// <summary>
    /// Starts the app on the stand-in phone and reads commands, one a line, from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Contains("--server-only"))
            {
                Server.BackendServer.Main();
                return 0;
            }
            var phone = new Phone(args.Contains("--tablet"));
            var screen = new Screen(phone);
            phone.Loop.Settle();
            Console.WriteLine(screen.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line);
                var said = screen.Run(line);
                if (!string.IsNullOrEmpty(said))
                {
                    Console.WriteLine(said);
                }
                Console.WriteLine(screen.Show());
            }
            return 0;
        }
    }
}
