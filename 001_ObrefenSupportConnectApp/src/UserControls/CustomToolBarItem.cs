/*
 * Shows or hides a toolbar item by adding it to or removing it from its parent ContentPage's
 * ToolbarItems list. Both bindable properties share one change callback, and list changes are
 * queued onto the main thread.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.UserControls
{
    public class CustomToolBarItem : ToolbarItem
    {
        #region Property

        /// <summary>
        /// Both properties default to true and use the same callback, so whichever was set last
        /// decides whether the item is listed.
        /// </summary>
        public static readonly BindableProperty IsAudioVisibleProperty = BindableProperty.Create("IsAudioVisible", typeof(bool), typeof(CustomToolBarItem), true, BindingMode.TwoWay, null, OnIsVisibleChanged);
        public bool IsAudioVisible
        {
            get { return (bool)GetValue(IsAudioVisibleProperty); }
            set { SetValue(IsAudioVisibleProperty, value); }
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(CustomToolBarItem), true, BindingMode.TwoWay, null, OnIsVisibleChanged);
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        #endregion
        public CustomToolBarItem()
        {
            InitVisibility();
        }

        /// <summary>
        /// Applies the current IsAudioVisible to the page's list, but only once Parent is set.
        /// </summary>
        public void InitVisibility()
        {
            OnIsVisibleChanged(this, false, IsAudioVisible);
        }

        static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var item = bindable as CustomToolBarItem;
            if (item == null || item.Parent == null)
                return;

            // The parent must be a ContentPage, or this cast throws.
            IList<ToolbarItem> items = ((ContentPage)item.Parent).ToolbarItems;
            // Only a boxed true shows the item; false or null hides it.
            if (true.Equals(newvalue))
            {
                if (!items.Contains(item))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        items.Add(item);
                    });
                }
            }
            else
            {
                if (items.Contains(item))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        items.Remove(item);
                    });
                }
            }
        }
    }
}
