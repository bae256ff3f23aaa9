using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Server;
using Obrefen.Support.ConnectApp.Services.Authentication;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obrefen.Support.ConnectApp.Host
{
    /// <summary>
    /// The phone the app runs on: the backend stand-in, the headless platform, then the app
    /// started as MainActivity starts it. Page Appearing and Disappearing follow the page on
    /// screen, as a renderer sends them.
    /// </summary>
    public class Phone
    {
        readonly HostPropertyStore storage = new HostPropertyStore();
        Page visiblePage;
        Application app;

        public Phone(bool tablet = false)
        {
            Wipe();
            Server = BackendServer.Start();
            Loop = new MainLoop { AfterWork = TrackVisiblePage };
            Loop.Invoke(() =>
            {
                Device.PlatformServices = new HostPlatformServices(Loop);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    if (e.ExceptionObject is Exception exception)
                    {
                        Crashes.TrackError(exception, new Dictionary<string, string> { { "IsTerminating ", e.IsTerminating.ToString() } });
                    }
                };
            });
            Launch();
        }

        public MainLoop Loop { get; }

        public BackendServer Server { get; }

        /// <summary>
        /// A new phone has nothing stored.
        /// </summary>
        static void Wipe()
        {
            Xamarin.Essentials.Preferences.Clear(null);
            Xamarin.Essentials.Preferences.Clear(Constants.UserLevelSettings);
        }

        /// <summary>
        /// The page alerts (DisplayAlert) waiting for an answer, oldest first.
        /// </summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public App App => (App)Application.Current;

        /// <summary>
        /// What MainActivity.OnCreate does before LoadApplication, then the app.
        /// </summary>
        public void Launch()
        {
            Loop.Invoke(() =>
            {
                EndProcess();
                NewProcess();
                B2CAuthenticationService.UiParent = this;
                DependencyService.Get<IAnalyticsService>().PushFirebaseScreen("launch_screen");
                app = new App();
                app.SendStart();
            });
        }

        /// <summary>
        /// The app that ran before (on this phone or another) ends with its process: its chat's
        /// timers stop, so they no longer act on the app that runs now.
        /// </summary>
        static void EndProcess()
        {
            if (App.Container == null)
            {
                return;
            }
            var chat = Autofac.ResolutionExtensions.Resolve<ViewModels.ChatPageViewModel>(App.Container);
            foreach (var field in typeof(ViewModels.ChatPageViewModel).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                (field.GetValue(chat) as System.Timers.Timer)?.Dispose();
            }
        }

        /// <summary>
        /// A launch starts a new process: Forms' dependency service begins empty and finds the
        /// [assembly: Dependency] services again, and the platform's own are registered anew.
        /// </summary>
        void NewProcess()
        {
            var type = typeof(DependencyService);
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
            ((System.Collections.IList)type.GetField("DependencyTypes", flags).GetValue(null)).Clear();
            ((System.Collections.IDictionary)type.GetField("DependencyImplementations", flags).GetValue(null)).Clear();
            type.GetField("s_initialized", flags).SetValue(null, false);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(storage);
        }

        /// <summary>
        /// Closes the app (its properties saved, as when it goes to sleep) and launches it again
        /// on the same device.
        /// </summary>
        public void Restart()
        {
            Loop.Invoke(() =>
            {
                App.SendSleep();
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                }
                Alerts.Clear();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                visiblePage?.SendDisappearing();
                visiblePage = null;
            });
            Loop.Settle();
            Launch();
        }

        /// <summary>
        /// The page on screen: the top modal page, else the main page, through navigation and
        /// flyout pages to the page they show.
        /// </summary>
        public static Page CurrentPage()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
            {
                return null;
            }
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (true)
            {
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is FlyoutPage flyout && flyout.Detail != null)
                {
                    page = flyout.Detail;
                }
                else
                {
                    return page;
                }
            }
        }

        void TrackVisiblePage()
        {
            if (Application.Current != app)
            {
                return;
            }
            var page = CurrentPage();
            if (page != visiblePage)
            {
                var old = visiblePage;
                visiblePage = page;
                old?.SendDisappearing();
                page?.SendAppearing();
            }
        }
    }
}
