/*
 * Chat screen code-behind that binds to a ChatPageViewModel resolved from the app's Autofac
 * container and routes user taps to the chat list, call popups and call pages. Call buttons check
 * the view model's AudioOverVideoEnabled flag and the in-progress state of the Twilio video or
 * audio service. If a call is already running they push its page. Otherwise they push a popup and
 * then clear IsAgentInitiatedPopup. Lifecycle events are forwarded to the view model, and Dismiss
 * resets the whole navigation stack after the user confirms.
 */
using System;
using System.Timers;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.ViewModels;
using Rg.Plugins.Popup.Services;
using Autofac;
using System.Web;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Helpers;
using Devices = Xamarin.Forms.Device;
using AppResource = Obrefen.Support.ConnectApp.Resources.AppResources;
using Obrefen.Support.ConnectApp.Resources;
using Plugin.Connectivity;
using Obrefen.Support.ConnectApp.UserControls;
using Obrefen.Support.ConnectApp.Controls;

namespace Obrefen.Support.ConnectApp.Views
{
    public partial class ChatPage : ContentPage
    {
        public ChatPage()
        {
            InitializeComponent();
            BindingContext = App.Container.Resolve<ChatPageViewModel>();

            // Exposes the XAML list so code outside the page can reach it; OnAppearing assigns it
            // again.
            ChatListProperty = ChatList;
        }

        public ExtendedListView ChatListProperty { get; set; }

        /// <summary>
        /// Flushes messages held back while the user was scrolled away and jumps back to the newest
        /// message.
        /// </summary>
        public void ScrollTap(object sender, EventArgs e)
        {
            lock (new object())
            {
                if (BindingContext != null)
                {
                    ChatPageViewModel vm = BindingContext as ChatPageViewModel;
                    // The collection changes and the scroll are queued onto the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Each dequeued message goes to index 0, so a queue holding A then B
                        // leaves Messages starting B, A, and the newest message ends up first.
                        while (vm.DelayedMessages.Count > 0)
                        {
                            vm.Messages.Insert(0, vm.DelayedMessages.Dequeue());
                        }

                        // Clears the "new messages" indicator state once everything pending has
                        // been shown.
                        vm.ShowScrollTap = false;
                        vm.LastMessageVisible = true;
                        vm.PendingMessageCount = 0;
                        ChatList?.ScrollToFirst();
                    });

                }

            }
        }

        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            chatInput.UnFocusEntry();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ((NavigationPage)App.Current.MainPage).BarBackgroundColor = Color.Green;
            // The initial message is awaited before the view model's own OnAppearing runs.
            await App.Container.Resolve<ChatPageViewModel>().SendInitialMessage();

            ChatPageViewModel vm = BindingContext as ChatPageViewModel;
            if (vm != null)
            {
                vm.OnAppearing();
            }
            ChatListProperty = ChatList;
        }


        protected  override void OnDisappearing()
        {
            base.OnDisappearing();
            ChatPageViewModel vm = BindingContext as ChatPageViewModel;
            if (vm != null)
            {
                vm.OnDisappearing();
            }
        }

        public void Dismiss()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResource.ChatAlertTitle, AppResource.ChatAlertMessage, AppResource.ChatAlertYesTxt, AppResource.ChatAlertNoTxt))
                {
                    // On confirmation, session data is cleared before the fresh MainPage replaces
                    // the root, which discards this page and its stack.
                    App.Container.Resolve<ChatPageViewModel>().ClearSessionData();
                    MainPage page = new MainPage();
                    Application.Current.MainPage = new NavigationPage(page);
                }
            });
        }

        async void OnAudioClick(object sender, EventArgs e)
        {
            ITwilioVideoChat videoChat = DependencyService.Resolve<ITwilioVideoChat>();
            videoChat.IsMessageReceived = false;

            // With audio over video enabled, an audio request reuses the video call pipeline and
            // only the call type marks it as audio.
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
            {
                if (videoChat.IsVideoCallInprogress)
                {
                    NaviagteToVideoPage();
                }
                else
                {
                    App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.Audio;

                    await PopupNavigation.Instance.PushAsync(new VideoPopupAlert(null, null), true);
                }
            }
            else
            {
                // Audio-only mode checks the separate audio call service instead of the video one.
                ITwilioAudioCall audioCall = DependencyService.Resolve<ITwilioAudioCall>();
                if (audioCall.IsAudioCallInprogress)
                {
                    NaviagteToAudioPage();
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AudioPopup(null, null), true);
                }
            }


            // Runs after the awaited popup push or the navigation call, in every branch.
            App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
        }

        /// <summary>
        /// Picks the call page to match the current mode; the push is not awaited.
        /// </summary>
        void NaviagteToAudioPage()
        {
            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
            {
                Navigation.PushAsync(new VideoChatPage());
            }
            else
            {
                Navigation.PushAsync(new AudioCallPage());
            }
        }

        void NaviagteToVideoPage()
        {
            Navigation.PushAsync(new VideoChatPage());
        }

        async void OnVideoClick(object sender, EventArgs e)
        {
            ITwilioVideoChat videoChat = DependencyService.Resolve<ITwilioVideoChat>();
            videoChat.IsMessageReceived = false;

            // Both branches navigate to the video page when a call is running, and both otherwise
            // show the same popup. The only difference is that audio-over-video mode first sets
            // the call type to Video.
            if (!App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
            {

                   
                if (videoChat.IsVideoCallInprogress)
                {
                    NaviagteToVideoPage();
                }

                else
                {

                    await PopupNavigation.Instance.PushAsync(new VideoPopupAlert(null, null), true);
                }
            }
            else
            {
                if (videoChat.IsVideoCallInprogress)
                {
                    NaviagteToVideoPage();
                }
                else
                {

                    App.Container.Resolve<ChatPageViewModel>().CurrentCallType = ChatPageViewModel.ConferenceChannel.Video;

                    await PopupNavigation.Instance.PushAsync(new VideoPopupAlert(null, null), true);

                }
            }

            App.Container.Resolve<ChatPageViewModel>().IsAgentInitiatedPopup = false;
        }

        /// <summary>
        /// Returns to a call already in progress without showing any popup.
        /// </summary>
        public void FloatingButtonClicked(object sender, EventArgs e)
        {

            ITwilioVideoChat videoChat = DependencyService.Resolve<ITwilioVideoChat>();
            videoChat.IsMessageReceived = false;

            if (App.Container.Resolve<ChatPageViewModel>().AudioOverVideoEnabled)
            {
                // In audio-over-video mode with no video call running, the tap does nothing.
                if (videoChat.IsVideoCallInprogress)
                {
                    NaviagteToVideoPage();
                    return;
                }
            }
            else
            {
                if (videoChat.IsVideoCallInprogress)
                {
                    NaviagteToVideoPage();
                    return;
                }
                else
                {
                    // In audio-only mode this opens AudioCallPage without checking whether an
                    // audio call is running.
                    NaviagteToAudioPage();
                    return;
                }
            }
        }
    }
}
