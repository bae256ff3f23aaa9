/*
 * Builds the Android view for a HyperLinkArticalsViewCell whose binding context is a ChatMessage.
 * It inflates a list-item layout, sets a translated title that includes the article count, and
 * adds one TextView per article action, showing its short title. Titles are blue, or purple if the
 * action is already marked clicked. Each title carries a CustomClickableSpan that keeps the cell's
 * message. On tap, the span finds the matching action, marks it clicked, executes its document
 * URL, registers the click and view with the chat page view model, and turns the text purple. The
 * renderer's fields are shared and are overwritten by every cell built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Views.Cells;
using AView = Android.Views.View;
using View = Xamarin.Forms.View;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(HyperLinkArticalsViewCell), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.HyperLinkTextViewRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    /// <summary>
    /// Renders HyperLinkArticalsViewCell; a cell whose binding context is not a ChatMessage falls
    /// through to the default renderer.
    /// </summary>
    public class HyperLinkTextViewRenderer: ViewCellRenderer
    {
        /// <summary>
        /// Short title of the article being added in the loop; it is overwritten on each pass.
        /// </summary>
        string actionUrl;
        /// <summary>
        /// Maps each title view's id, which is its loop index, to the article's short title, and is
        /// replaced for every ChatMessage cell.
        /// </summary>
        Dictionary<int, string> articalData;
        TextView tv;
        /// <summary>
        /// Holds the message of the last cell built; each click span keeps the message of its own
        /// cell when it is made.
        /// </summary>
        ChatMessage textMsgVm;

        /// <summary>
        /// convertView is never reused; a fresh layout is inflated on every call.
        /// </summary>
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var inflator = (LayoutInflater)Forms.Context.GetSystemService(Context.LayoutInflaterService);
            LinearLayout mainLinearView = (LinearLayout)inflator.Inflate(Resource.Layout.HyperLinkViewListItem, null, false);

            textMsgVm = item.BindingContext as ChatMessage;
            if (textMsgVm != null)
            {
                var msg = textMsgVm.AgentResponse as HyperLinkArticalMessageResponse;
                var innerLayout = mainLinearView.FindViewById<LinearLayout>(Resource.Id.linearTop);
                articalData = new Dictionary<int, string>();

                var titleTextView = mainLinearView.FindViewById<TextView>(Resource.Id.chatBankView);
                // The number of article actions is passed as the format argument of the translated
                // title.
                titleTextView.Text = string.Format(TranslationHelper.Translate("TopArticlesTitle", CultureInfo.CurrentCulture), msg.articalListActions.Count);
                titleTextView.SetTextSize(ComplexUnitType.Dip, 18f);

                for (int i = 0; i < msg.articalListActions.Count; i++)
                {
                    actionUrl = msg.articalListActions[i].documentShortTitle; 

                    LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    layoutParams.SetMargins(5, 15, 5, 15);                 

                    tv = new TextView(context);
                    // The id is the loop index, so ids run from 0 to count minus 1 within a cell
                    // and never collide as dictionary keys.
                    tv.Id = i;
                   
                    articalData.Add(tv.Id, msg.articalListActions[i].documentShortTitle);
                    tv.SetPadding(5, 10, 15, 10);
                    SpannableString ss = new SpannableString(actionUrl);

                    var blue = Color.FromHex("#196DC8").ToAndroid();
                    var purple = Color.FromHex("#800080").ToAndroid();

                    var foregroundColorSpan = new ForegroundColorSpan(blue);
                    // IsClicked lives on the model, so a cell rebuilt after a tap still shows the
                    // title in purple.
                    if (msg.articalListActions[i].IsClicked)
                    {
                        foregroundColorSpan = new ForegroundColorSpan(purple);
                    }

                    // LinkMovementMethod is what routes taps on the text to the ClickableSpan.
                    tv.MovementMethod = LinkMovementMethod.Instance;
                    // Both spans cover the whole title. The click span is created here, so it
                    // captures the textMsgVm of this cell.
                    ss.SetSpan(new CustomClickableSpan(this), 0, ss.Length(), SpanTypes.InclusiveInclusive);
                    ss.SetSpan(foregroundColorSpan, 0, ss.Length(), SpanTypes.InclusiveInclusive);
                    tv.TextFormatted = ss;
                    tv.LayoutParameters = layoutParams;
                    tv.SetBackgroundColor(Color.White.ToAndroid());

                    innerLayout.AddView(tv);
                }
                return mainLinearView;
            }

            return base.GetCellCore(item, convertView, parent, context);
        }

        class CustomClickableSpan : ClickableSpan
        {
            ChatMessage textMsgVm;
            public CustomClickableSpan(HyperLinkTextViewRenderer hyperLinkTextViewRenderer)
            {
                // The message is copied now because the renderer's field is overwritten when the
                // next cell is built.
                textMsgVm = hyperLinkTextViewRenderer.textMsgVm;
            }

            public override void UpdateDrawState(TextPaint ds)
            {
                // Base UpdateDrawState is not called, so neither the default link colour nor the
                // underline is applied. The colour comes from the ForegroundColorSpan instead.
                ds.UnderlineText = false;
            }

            public override void OnClick(AView widget)
            {
                // The title is read back from the selection range. For example, a 14-character
                // title spanned from 0 to 14 yields the whole title as url.
                var text = ((TextView)widget).Text;
                var textSelectionEnd = ((TextView)widget).SelectionEnd;
                var textSelectionStart = ((TextView)widget).SelectionStart;

                string url = text.Substring(textSelectionStart, textSelectionEnd - textSelectionStart);
                
                var msg = textMsgVm.AgentResponse as HyperLinkArticalMessageResponse;
                // Find returns the first action whose short title matches, so duplicate titles
                // resolve to the first one.
                var articleAction = msg.articalListActions.Find(x => x.documentShortTitle == url);
                if (articleAction!=null)
                {
                    articleAction.IsClicked = true;
                    textMsgVm?.Execute(articleAction.documentUrl);
                    textMsgVm?.ChatPageViewModel.RegisterCoveoArticleClick(articleAction);
                    textMsgVm?.ChatPageViewModel.RegisterCoveoArticleView(articleAction);
                }
                // A purple span over the tapped range recolours the text immediately, without
                // rebuilding the cell.
                var purple = Color.FromHex("#800080").ToAndroid();
                var foregroundColorSpanPurple = new ForegroundColorSpan(purple);
                var spannable = ((TextView)widget).TextFormatted as SpannableString;
                spannable.SetSpan(foregroundColorSpanPurple, textSelectionStart, textSelectionEnd, SpanTypes.ExclusiveExclusive);

            }
        }
    }
}
