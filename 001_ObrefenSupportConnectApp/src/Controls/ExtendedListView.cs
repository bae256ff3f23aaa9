using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.Controls
{
    /// <summary>
    /// A ListView that runs a command with each item as it appears or disappears, and can scroll
    /// back to its first item.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public static readonly BindableProperty ItemAppearingCommandProperty =
            BindableProperty.Create(nameof(ItemAppearingCommand), typeof(ICommand), typeof(ExtendedListView));

        public static readonly BindableProperty ItemDisappearingCommandProperty =
            BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(ICommand), typeof(ExtendedListView));

        public ExtendedListView()
        {
            ItemAppearing += (sender, e) => ItemAppearingCommand?.Execute(e.Item);
            ItemDisappearing += (sender, e) => ItemDisappearingCommand?.Execute(e.Item);
        }

        public ICommand ItemAppearingCommand
        {
            get { return (ICommand)GetValue(ItemAppearingCommandProperty); }
            set { SetValue(ItemAppearingCommandProperty, value); }
        }

        public ICommand ItemDisappearingCommand
        {
            get { return (ICommand)GetValue(ItemDisappearingCommandProperty); }
            set { SetValue(ItemDisappearingCommandProperty, value); }
        }

        /// <summary>
        /// Scrolls to the first item, if there is one.
        /// </summary>
        public void ScrollToFirst()
        {
            var first = ItemsSource?.Cast<object>().FirstOrDefault();
            if (first != null)
            {
                ScrollTo(first, ScrollToPosition.Start, false);
            }
        }
    }
}
