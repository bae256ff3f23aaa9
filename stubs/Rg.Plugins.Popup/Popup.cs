// Stand-in for Rg.Plugins.Popup: popup pages on a stack of their own, shown over the current page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    using Rg.Plugins.Popup.Pages;

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

            static Task OnMainThread(Action action)
            {
                if (!Device.IsInvokeRequired)
                {
                    action();
                    return Task.CompletedTask;
                }
                return Device.InvokeOnMainThreadAsync(action);
            }

            /// <summary>
            /// The pushed page appears over the current page, which keeps its own state and gets no
            /// Disappearing, as on a phone.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                return OnMainThread(() =>
                {
                    // The popup's parent is the app's main page, whose navigation its handlers use.
                    page.Parent = Application.Current.MainPage;
                    stack.Add(page);
                    page.SendAppearing();
                });
            }

            /// <summary>
            /// Removes the top popup, if one is shown.
            /// </summary>
            public Task PopAsync(bool animate = true)
            {
                return OnMainThread(() =>
                {
                    if (stack.Count > 0)
                    {
                        var page = stack[stack.Count - 1];
                        stack.RemoveAt(stack.Count - 1);
                        page.SendDisappearing();
                    }
                });
            }
        }
    }
}
