// Stand-in for Acr.UserDialogs: keeps the alerts and the loading text it is asked to show, for a host to show them.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();
    }

    /// <summary>
    /// One alert as it was asked for.
    /// </summary>
    public class AlertShown
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Every alert asked for since the process started, oldest first.
        /// </summary>
        public static List<AlertShown> Alerts { get; } = new List<AlertShown>();

        /// <summary>
        /// The loading text on screen, or null when none is.
        /// </summary>
        public static string Loading { get; private set; }

        /// <summary>
        /// The alert is shown and taken as read: nobody here taps its button.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            lock (Alerts)
            {
                Alerts.Add(new AlertShown { Title = title, Message = message, OkText = okText ?? "OK" });
            }
            return Task.CompletedTask;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Loading = title ?? string.Empty;
        }

        public void HideLoading()
        {
            Loading = null;
        }
    }
}
