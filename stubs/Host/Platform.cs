// Stand-in for the Android platform under Xamarin.Forms: a main-thread loop and the services Forms asks the platform for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obrefen.Support.ConnectApp.Host
{
    /// <summary>
    /// The app's main thread: runs posted work one item at a time. An exception from the work
    /// (an async void handler's included) is printed, not fatal.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;

        public MainLoop()
        {
            // The app, its HTTP calls and the backend stand-in share this process's thread pool;
            // enough threads from the start keep a waiting caller from delaying them.
            ThreadPool.SetMinThreads(32, 32);
            HttpRequestsInFlight.Watch();
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>
        /// Runs after every work item on the main thread.
        /// </summary>
        public Action AfterWork { get; set; }

        public Action<Exception> OnError { get; set; } = e => Console.WriteLine("!! " + e);

        public bool IsMainThread => Thread.CurrentThread == thread;

        public DateTime LastWork { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// No work is queued or running.
        /// </summary>
        public bool IsIdle => pending == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            Invoke(() => d(state));
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result; its exception is rethrown here.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until no HTTP request is in flight and no work has run for quietMs, or until
        /// maxMs have passed.
        /// </summary>
        public void Settle(int quietMs = 400, int maxMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                var lastChange = LastWork > HttpRequestsInFlight.LastChange ? LastWork : HttpRequestsInFlight.LastChange;
                if (IsIdle && HttpRequestsInFlight.Count == 0 && (DateTime.UtcNow - lastChange).TotalMilliseconds >= quietMs)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    OnError(e);
                }
                finally
                {
                    LastWork = DateTime.UtcNow;
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }

    /// <summary>
    /// Counts the HttpClient requests sent and not yet answered, from HttpClient's diagnostic events.
    /// </summary>
    public class HttpRequestsInFlight : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int count;
        static IDisposable subscription;

        public static int Count => count;

        /// <summary>
        /// When a request was last sent or answered.
        /// </summary>
        public static DateTime LastChange { get; private set; } = DateTime.UtcNow;

        public static void Watch()
        {
            if (subscription == null)
            {
                subscription = DiagnosticListener.AllListeners.Subscribe(new HttpRequestsInFlight());
            }
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.Request" || value.Key == "System.Net.Http.Response")
            {
                Interlocked.Add(ref count, value.Key == "System.Net.Http.Request" ? 1 : -1);
                LastChange = DateTime.UtcNow;
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    /// <summary>
    /// What Forms asks of the platform, answered for a phone with no screen.
    /// </summary>
    public class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public HostPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the host.");

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Browser.OpenAsync(uri.ToString(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    /// <summary>
    /// Animation frames every 16 ms on the main thread.
    /// </summary>
    class HostTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HostTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class HostDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The app's stored properties: kept in memory on the phone, so a restart of the app finds
    /// them again.
    /// </summary>
    class HostPropertyStore : IDeserializer
    {
        readonly Dictionary<string, object> stored = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (stored)
            {
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(stored));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (stored)
            {
                stored.Clear();
                foreach (var property in properties)
                {
                    stored[property.Key] = property.Value;
                }
            }
            return Task.CompletedTask;
        }
    }
}
