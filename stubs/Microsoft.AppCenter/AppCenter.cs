// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): keeps what it is sent in memory instead of sending it.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose = 2,
        Debug = 3,
        Error = 6
    }

    public static class AppCenter
    {
        /// <summary>
        /// Nothing to connect to here: the services keep what they are sent in memory.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        /// <summary>
        /// Every event tracked since the process started, oldest first.
        /// </summary>
        public static List<KeyValuePair<string, IDictionary<string, string>>> Events { get; } = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
            {
                Events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
    }

    public class Crashes
    {
        /// <summary>
        /// Every error tracked since the process started, oldest first.
        /// </summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            lock (Errors)
            {
                Errors.Add(exception);
            }
        }
    }
}
