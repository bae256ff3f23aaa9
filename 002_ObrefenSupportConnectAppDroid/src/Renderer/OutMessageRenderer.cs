/*
 * Renders outgoing chat cells as native bubbles inflated from the RightChatBubble layout, with
 * time, user and text. URL-like words in every message become underlined blue clickable spans that
 * execute through the message. Unlike incoming cells, link spans do not depend on an agent
 * response, and there are no buttons or color choices. NativeAndroidCell is a LinearLayout that
 * wraps a right bubble showing only the text and exposes the Forms cell as its Element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Obrefen.Support.ConnectApp.Droid;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Views.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(OutgoingViewCell), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.OutMessageRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class OutMessageRenderer : ViewCellRenderer
    {
        /// <summary>
        /// This holds the last message bound; each span keeps the message of its own cell when it
        /// is made.
        /// </summary>
        public ChatMessage TextMsgVm { get; set; }

        public string HyperLink { get; set; }

        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // The inflater comes from Forms.Context, and a new bubble is inflated on every call
            // instead of reusing convertView.
            LayoutInflater inflater = (LayoutInflater)Forms.Context.GetSystemService(MainActivity.LayoutInflaterService);

            ChatMessage textMsgVm = item.BindingContext as ChatMessage;
            TextMsgVm = textMsgVm;

            if (TextMsgVm != null)
            {
                LinearLayout template = (LinearLayout)inflater.Inflate(Resource.Layout.RightChatBubble, null, false);
                // 12-hour invariant time with AM/PM, e.g. 09:30 shows "09:30 AM"; with no time,
                // the view is removed from the layout.
                if (TextMsgVm.ReceivedTime != null)
                    template.FindViewById<TextView>(Resource.Id.textTime).Text = TextMsgVm.ReceivedTime.Value.ToString("hh:mm tt", CultureInfo.InvariantCulture);
                else
                    template.FindViewById<TextView>(Resource.Id.textTime).Visibility = ViewStates.Gone;
                template.FindViewById<TextView>(Resource.Id.textusername).Text = TextMsgVm.User;
                 template.FindViewById<TextView>(Resource.Id.OutmessageText).Text = TextMsgVm.Text;
                TextView textView = template.FindViewById<TextView>(Resource.Id.OutmessageText);


                // Links around the text (https)
                List<string> strList = GetUrls(TextMsgVm.Text);

                // Link spans are added to every outgoing message that contains a URL-like word,
                // whatever its sender or type.
                if (strList != null && strList.Count > 0)
                {
                    string text = TextMsgVm.Text;
                    SpannableString spannableString = new SpannableString(text);
                    int start = 0;
                    foreach (string url in strList)
                    {
                        // find the start and end position of the link
                        int indexStart = text.IndexOf(url, start, StringComparison.InvariantCultureIgnoreCase);
                        int indexEnd = indexStart + url.Length;
                        spannableString.SetSpan(new UnderlineSpan(), indexStart, indexEnd, SpanTypes.ExclusiveExclusive);
                        // InclusiveExclusive lets text inserted at the start edge join the span,
                        // while the underline and color spans exclude both edges.
                        spannableString.SetSpan(new OutMessageClickableSpan(this), indexStart, indexEnd, SpanTypes.InclusiveExclusive);
                        spannableString.SetSpan(new ForegroundColorSpan(global::Android.Graphics.Color.Blue), indexStart, indexEnd, SpanTypes.ExclusiveExclusive);
                        // Moving start past the last match keeps the same occurrence from being
                        // found again.
                        start = indexStart + 1;
                    }
                    textView.TextFormatted = spannableString;
                    // LinkMovementMethod is what routes taps on the text to the clickable spans.
                    textView.MovementMethod = LinkMovementMethod.Instance;

                }
                
                return template;
            }
            
            // A non-ChatMessage binding context falls back to the default ViewCell rendering.
            return base.GetCellCore(item, convertView, parent, context);
        }

        private List<string> GetUrls(string text)
        {
            List<string> strList = new List<string>();
            var links = text.Split("\t\n ".ToCharArray()).Where(s => s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

            foreach (string l in links)
            {
                strList.Add(l);
            }

            return strList;
        }

    }

    /// <summary>
    /// A native view wrapping one right bubble; INativeElementView lets Xamarin.Forms map the view
    /// back to its OutgoingViewCell.
    /// </summary>
    class NativeAndroidCell : LinearLayout, INativeElementView
    {
        public OutgoingViewCell NativeCell { get; private set; }

        public Element Element => NativeCell;

        public NativeAndroidCell(Context context, OutgoingViewCell cell) : base(context)
        {
            ChatMessage textMsgVm = cell.BindingContext as ChatMessage;
            LayoutInflater inflater = (LayoutInflater)Forms.Context.GetSystemService(MainActivity.LayoutInflaterService);
            LinearLayout template = (LinearLayout)inflater.Inflate(Resource.Layout.RightChatBubble, null, false);
            // Without a ChatMessage binding context, the bubble keeps whatever text the layout
            // defines.
            if (textMsgVm != null)
            {
                template.FindViewById<TextView>(Resource.Id.OutmessageText).Text = textMsgVm.Text;
            }
            AddView(template);
        }
    }

    /// <summary>
    /// Click handler for one link range; it keeps the message that was bound when the span was
    /// created.
    /// </summary>
    class OutMessageClickableSpan : ClickableSpan
    {
        ChatMessage message;

        public OutMessageClickableSpan(OutMessageRenderer outMessage)
        {
            message = outMessage.TextMsgVm;
        }

        public override void OnClick(View widget)
        {
            // Reads the link from the TextView's selection, which LinkMovementMethod sets to the
            // tapped span before calling OnClick.
            var input = ((TextView)widget).Text;
            int position2 = ((TextView)widget).SelectionEnd;
            int position1 = ((TextView)widget).SelectionStart;
            string link = input.Substring(position1, (position2 - position1));
            if (link.Contains("http://") || link.Contains("https://"))
            {
                message?.Execute(link);
            }
            else
            {
                link = "https://" + link;
                message?.Execute(link);
            }
        }
    }
}
