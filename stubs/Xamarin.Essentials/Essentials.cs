// Stand-in for the platform part of Xamarin.Essentials on the host: the device's state lives in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly Dictionary<string, Dictionary<string, string>> stores = new Dictionary<string, Dictionary<string, string>>();

        static Dictionary<string, string> Store(string sharedName)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(sharedName ?? string.Empty, out var store))
                {
                    store = new Dictionary<string, string>();
                    stores[sharedName ?? string.Empty] = store;
                }
                return store;
            }
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);

        public static string Get(string key, string defaultValue, string sharedName)
        {
            var store = Store(sharedName);
            lock (store)
            {
                return store.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value) => Set(key, value, null);

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public static void Set(string key, string value, string sharedName)
        {
            var store = Store(sharedName);
            lock (store)
            {
                if (value == null)
                {
                    store.Remove(key);
                }
                else
                {
                    store[key] = value;
                }
            }
        }

        public static void Clear(string sharedName)
        {
            var store = Store(sharedName);
            lock (store)
            {
                store.Clear();
            }
        }
    }

    public static class SecureStorage
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (values)
            {
                return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            // A null value is stored here and later read back as null, unlike Xamarin.Essentials,
            // which throws ArgumentNullException for a null value.
            lock (values)
            {
                values[key] = value;
            }
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The device's network; a host switches it, and a change is reported to ConnectivityChanged.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return networkAccess; }
            // Xamarin.Essentials offers only a getter; here the setter raises ConnectivityChanged
            // synchronously on the caller's thread, and setting the current value again raises
            // nothing.
            set
            {
                if (networkAccess != value)
                {
                    networkAccess = value;
                    ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
                }
            }
        }
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// The host plays an Android device.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer => "Stand-in";

        public static string Model => "Host";
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }

        public System.Drawing.Color? PreferredControlColor { get; set; }

        public System.Drawing.Color? PreferredToolbarColor { get; set; }
    }

    public static class Browser
    {
        /// <summary>
        /// Every address opened, oldest first, for a host to show.
        /// </summary>
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            // The address is only recorded and the options are ignored, unlike Xamarin.Essentials,
            // which launches a browser.
            lock (Opened)
            {
                Opened.Add(uri);
            }
            return Task.CompletedTask;
        }
    }

    public static class VersionTracking
    {
        /// <summary>
        /// A fixed value here, unlike Xamarin.Essentials, which reports the installed app's
        /// version.
        /// </summary>
        public static string CurrentVersion => "1.0";
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class MediaPickerOptions
    {
    }

    public static class MediaPicker
    {
        /// <summary>
        /// The photo the user picks next: a host sets it; with none set the user cancels.
        /// </summary>
        public static string NextPhoto { get; set; }

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var path = NextPhoto;
            NextPhoto = null;
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
