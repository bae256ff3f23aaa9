/*
 * Renders incoming chat cells as native bubbles inflated from the LeftChatBubble layout. For a
 * ChatMessage binding context, GetCellCore colors the username and bubble, shows or hides the
 * time, and fills in the user and text. For agent responses it also turns URL-like words into
 * underlined blue clickable spans and lays out up to ten preset buttons for text-and-button
 * responses. A button tap goes to Handle_Click, which either sends the button's response through
 * the view model and marks every button clicked, or executes the link or text part of a partly
 * matching label through the message. A tap on a link reaches InMessageClickableSpan, which
 * executes the tapped text as a URL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Obrefen.Support.ConnectApp.Droid;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.ViewModels;

using Obrefen.Support.ConnectApp.Views.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Button = Android.Widget.Button;
using ResponseButton = Obrefen.Support.ConnectApp.Message.Response.Button;

[assembly: ExportRenderer(typeof(IncomingViewCell), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.InMessageRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class InMessageRenderer : ViewCellRenderer
    {
        /// <summary>
        /// These fields belong to the renderer, not the cell, and hold the message bound most
        /// recently; each button and link is handed the message of its own cell.
        /// </summary>
        ChatPageViewModel chatPageViewModel;

        /// <summary>
        /// Set at the start of every GetCellCore call; InMessageClickableSpan reads it in its
        /// constructor, so spans must be created inside the same call that bound the message.
        /// </summary>
        public ChatMessage TextMsgVm { get; set; }

        public string HyperLink { get; set; }

        LinearLayout template;

        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {

            // A new bubble is inflated on every call rather than reusing convertView, using the
            // activity's inflater instead of the context argument.
            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(MainActivity.LayoutInflaterService);

            ChatMessage textMsgVm = item.BindingContext as ChatMessage;
            TextMsgVm = textMsgVm;
            chatPageViewModel = TextMsgVm?.ChatPageViewModel;
            if (TextMsgVm != null)
            {
                template = (LinearLayout)inflater.Inflate(Resource.Layout.LeftChatBubble, null, false);
                // Only the exact, case-sensitive value "Blue" gives a blue username on a white
                // bubble; any other value, including "blue", gives a red username on a red bubble.
                if(TextMsgVm.ChatBubbleColor.Equals("Blue"))
                {
                    Xamarin.Forms.Color color = Xamarin.Forms.Color.FromHex("#3E94EC");
                    Android.Graphics.Color color1 = color.ToAndroid();
                    template.FindViewById<TextView>(Resource.Id.textusername).SetTextColor(color1);
                    template.FindViewById<TextView>(Resource.Id.OutmessageText).SetBackgroundResource(Resource.Drawable.white_chat_bg);
                }
                else
                {
                    Xamarin.Forms.Color color = Xamarin.Forms.Color.FromHex("#EE5E68");
                    Android.Graphics.Color color1 = color.ToAndroid();
                    template.FindViewById<TextView>(Resource.Id.textusername).SetTextColor(color1);
                    template.FindViewById<TextView>(Resource.Id.OutmessageText).SetBackgroundResource(Resource.Drawable.red_chat_bg);
                }
               
                // Uses 12-hour time with AM/PM in the invariant culture, so 14:05 shows as "02:05
                // PM"; with no time, the view is removed from the layout.
                if (TextMsgVm.ReceivedTime != null)
                    template.FindViewById<TextView>(Resource.Id.textTime).Text = TextMsgVm.ReceivedTime.Value.ToString("hh:mm tt", CultureInfo.InvariantCulture);
                else
                    template.FindViewById<TextView>(Resource.Id.textTime).Visibility = ViewStates.Gone;
                template.FindViewById<TextView>(Resource.Id.textusername).Text = TextMsgVm.User;
                template.FindViewById<TextView>(Resource.Id.OutmessageText).Text = TextMsgVm.Text;
                TextView textView = template.FindViewById<TextView>(Resource.Id.OutmessageText);
                // Link spans and buttons are built only for messages that carry an agent response;
                // other messages keep their plain text.
                if (TextMsgVm.AgentResponse != null)
                {
                    // Links around the text (https)
                    List<string> strList = GetUrls(TextMsgVm.Text);

                    // If the text has no URL-like words, the plain Text set above stays as it is.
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
                            // Three spans cover the same range, for underline, tap handling and
                            // blue color; ExclusiveExclusive keeps text inserted at either edge
                            // outside the span.
                            spannableString.SetSpan(new UnderlineSpan(), indexStart, indexEnd, SpanTypes.ExclusiveExclusive);
                            // The span captures the message bound by this call, through the
                            // TextMsgVm property.
                            spannableString.SetSpan(new InMessageClickableSpan(this), indexStart, indexEnd, SpanTypes.ExclusiveExclusive);
                            spannableString.SetSpan(new ForegroundColorSpan(global::Android.Graphics.Color.Blue), indexStart, indexEnd, SpanTypes.ExclusiveExclusive);
                            // Moving start just past the last match keeps the same occurrence from
                            // being found again.
                            start = indexStart + 1;
                        }
                        textView.TextFormatted = spannableString;
                        // Without LinkMovementMethod, the TextView does not pass taps to
                        // ClickableSpan.
                        textView.MovementMethod = LinkMovementMethod.Instance;
                    }

                    // Buttons
                    if ((TextMsgVm.AgentResponse as TextButtonMessageResponse) != null && TextMsgVm.AgentResponse.MessageType == ResponseType.text_and_button)
                    {
                        // If any button was clicked earlier, all ten button views are hidden and
                        // the bubble is returned with text only.
                        ResponseButton button = ((TextButtonMessageResponse)TextMsgVm.AgentResponse).Buttons.Find(responseButton => responseButton.IsClicked == true);
                        if (button != null && button.IsClicked == true)
                        {    // if any of the button is clicked, remove all the buttons

                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard1).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard2).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard3).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard4).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard5).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard6).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard7).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard8).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard9).Visibility = ViewStates.Gone;
                            template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard10).Visibility = ViewStates.Gone;
                            return template;
                        }

                        // x counts the buttons placed so far: indices 0 to 9 map to adaptiveCard1
                        // to adaptiveCard10, and x stops growing at 10, so any further buttons are
                        // skipped.
                        int x = 0;
                        foreach (ResponseButton btn in ((TextButtonMessageResponse)TextMsgVm.AgentResponse).Buttons)
                        {
                            Button btnTask = null;
                            if (x <= 9)
                            {
                                if (x == 0)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard1);
                                else if (x == 1)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard2);
                                else if (x == 2)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard3);
                                else if (x == 3)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard4);
                                else if (x == 4)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard5);
                                else if (x == 5)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard6);
                                else if (x == 6)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard7);
                                else if (x == 7)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard8);
                                else if (x == 8)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard9);
                                else if (x == 9)
                                    btnTask = template.FindViewById<Button>(Resource.Id.InmessageText_adaptiveCard10);


                                btnTask.Visibility = ViewStates.Visible;
                                // The button shows the part of the label before "|", with braces
                                // removed, as produced by ReturnHyperLinkOrPlainText.
                                btnTask.Text = SetButtonTitle(btn.Action.ActionLabel);
                                
                                   
                                // The lambda captures the local textMsgVm rather than the
                                // TextMsgVm property, so a tap acts on this cell's message even
                                // after another cell has been bound.
                                btnTask.Click += (sender, e) => Handle_Click(sender, e, textMsgVm);

                                if (btn.IsClicked)
                                {
                                    btnTask.Enabled = false;
                                }
                                x++;
                            }
                      
                        }

                    }
                }
                return template;
            }
            // A cell whose binding context is not a ChatMessage falls back to the default ViewCell
            // rendering.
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

        private void Handle_Click(object sender, EventArgs e, ChatMessage message)
        {
            // if one of the dynamic buttons are clicked
            TextButtonMessageResponse adaptiveCardResponse = message.AgentResponse as TextButtonMessageResponse;
            Button btn = (Button)sender;
            // A label with no "|" is shown unchanged, so it matches the button text exactly here.
            ResponseButton clickedButton = adaptiveCardResponse.Buttons.Find(obj => obj.Action.ActionLabel == btn.Text);
            if (clickedButton != null)
            {
                // send the message
                chatPageViewModel.SendMessage(clickedButton.Action.ActionToResponse);
                //make the button clicked
                foreach (ResponseButton aButton in adaptiveCardResponse.Buttons)
                {
                    // Marking every button as clicked makes the next rendering of this message
                    // hide them all, through the early return in GetCellCore.
                    aButton.IsClicked = true;
                }

            }
            else
            {
                // this is for ActivitySupportedCards in which button titles contain the agent response as either string or hyperlink
                clickedButton = adaptiveCardResponse.Buttons.Find(obj => obj.Action.ActionLabel.Contains(btn.Text));
                if(clickedButton != null)
                {
                    // With isButtonLink true, the part after "|" is executed. For "{Help | Call
                    // support}" that is " Call support", leading space included.
                    message?.Execute(ReturnHyperLinkOrPlainText(clickedButton.Action.ActionToResponse, true));
                }
            }
        }

        private string SetButtonTitle(string buttonTitle)
        {
           return ReturnHyperLinkOrPlainText(buttonTitle);
        }

        /// <summary>
        /// Removes "{" and "}" and splits on "|", returning part 0 as a title or part 1 as a link.
        /// Spaces around "|" are kept, parts after the second are dropped, and a title without "|"
        /// comes back unchanged.
        /// </summary>
        private string ReturnHyperLinkOrPlainText(string buttonTitle, bool isButtonLink = false)
        {
            if (buttonTitle.Contains("|"))
            {
                // ex: reboot / {You can also contact support for help | phone number}
                buttonTitle = buttonTitle.Replace("{", "");
                buttonTitle = buttonTitle.Replace("}", "");
                var buttonArray = buttonTitle.Split('|');

                if (isButtonLink)
                    return buttonArray[1];
                else
                    return buttonArray[0];
            }
            else
            {
                return buttonTitle;
            }
        }
    }


    /// <summary>
    /// Click handler for one link range; it keeps the message of the renderer call that created it.
    /// </summary>
    class InMessageClickableSpan : ClickableSpan
    {
        ChatMessage message;

        public InMessageClickableSpan(InMessageRenderer inMessage)
        {
            message = inMessage.TextMsgVm;
        }

        public override void OnClick(View widget)
        {
            // Reads the link from the TextView's current selection, which LinkMovementMethod sets
            // to the tapped span's range.
            var input = ((TextView)widget).Text;
            int position2 = ((TextView)widget).SelectionEnd;
            int position1 = ((TextView)widget).SelectionStart;
            string link = input.Substring(position1, (position2 - position1));
            if (link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || link.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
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
