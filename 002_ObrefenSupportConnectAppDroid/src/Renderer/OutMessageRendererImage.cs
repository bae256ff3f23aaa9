/*
 * Turns each ChatMessage cell into a fresh ChatCellTemplate row. The row shows the time (or
 * collapses it), the user name and the message text, which is drawn in blue. Tapping the text
 * opens the message's SharedURLPath through a ChatPageViewModel. A new view is inflated on every
 * call; convertView is only handed on to the default renderer.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.Views.Cells;

[assembly: ExportRenderer(typeof(OutgoingTextImageCell), typeof(OutMessageRendererImage))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    /// <summary>
    /// Renders OutgoingTextImageCell: a cell whose binding context is a ChatMessage gets this
    /// layout; any other falls back to the default renderer.
    /// </summary>
    public class OutMessageRendererImage : ViewCellRenderer
    {
        /// <summary>
        /// Overwritten by every message cell that is built. Taps call OpenImage on the view model
        /// of the most recently built cell.
        /// </summary>
        private ChatPageViewModel chatpageViewModel;
        private TextView textView;

        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Android.Content.Context context)
        {
            LayoutInflater inflater = (LayoutInflater)Forms.Context.GetSystemService(Android.Content.Context.LayoutInflaterService);

            // A tap is handed the message of its own row.
            var messageData = item.BindingContext as ChatMessage;

            if (messageData != null)
            {
                chatpageViewModel = messageData.ChatPageViewModel;
                
                LinearLayout itemView = (LinearLayout)inflater.Inflate(Resource.Layout.ChatCellTemplate, null, false);

                if (messageData.ReceivedTime != null)
                {
                    // Formats the time on a 12-hour clock in invariant culture; for example, 14:05
                    // becomes "02:05 PM".
                    itemView.FindViewById<TextView>(Resource.Id.Time).Text = messageData.ReceivedTime.Value.ToString("hh:mm tt", CultureInfo.InvariantCulture);
                }
                else
                {
                    // Gone also removes the time's space from the row, not just its text.
                    itemView.FindViewById<TextView>(Resource.Id.Time).Visibility = ViewStates.Gone;
                }

                itemView.FindViewById<TextView>(Resource.Id.AgentName).Text = messageData.User;
                itemView.FindViewById<TextView>(Resource.Id.Message).Text = messageData.Text;
                textView = itemView.FindViewById<TextView>(Resource.Id.Message);
                textView.SetTextColor(Android.Graphics.Color.Blue);
                // The lambda captures this row's message, so the tap opens that message's URL.
                textView.Click += (sender, e) => messageClickEvent(sender, e, messageData);

                return itemView;
            }
            // Cells whose binding context is not a ChatMessage fall back to the default ViewCell
            // rendering.
            return base.GetCellCore(item, convertView, parent, context);
        }
        void messageClickEvent(object sender, EventArgs e, ChatMessage viewItem)
        {
            chatpageViewModel.OpenImage(viewItem.SharedURLPath);
        }
    }
}
