/*
 * Walks a simulated phone through whole chat flows against a local backend server. The flows cover
 * the product prompt, the pre-chat form and its checks, the queue notice, inactivity timeouts,
 * periodic messages, feedback, articles, image galleries and photo attachments. Each test scripts
 * its steps with Run and checks the screen dump from Show and the last message on the chat
 * channel. It also checks what the server recorded in its customers, requests, analytics and
 * feedback collections. Tests that change the server's settings save the old values first and
 * restore them in a finally block, so later tests see the values they had before.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Server;
using Obrefen.Support.ConnectApp.UserControls;
using Obrefen.Support.ConnectApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class ChatFlowTests
    {
        /// <summary>
        /// Builds a bot text message with a text box prompt. With autoPopulate true the box is a
        /// product search that accepts only listed products; with false it takes any text.
        /// </summary>
        static string Prompt(bool autoPopulate) =>
            "agent {\"payload\":{\"type\":\"text_msg\",\"actions\":[[{\"actionType\":\"text\",\"actionLabel\":\"Tell me.\"}]]},\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\","
            + "\"customTextBox\":{\"showTextboxName\":true,\"autoPopulate\":" + (autoPopulate ? "true" : "false") + "}}";

        /// <summary>
        /// Returns the message field of the last channel message, which includes the bot prefix
        /// when one is in effect.
        /// </summary>
        static string Last(TestPhone phone) => (string)JObject.Parse(phone.LastOnChannel())["message"];

        /// <summary>
        /// Counts recorded requests whose key starts with path, holding the collection's lock while
        /// it enumerates.
        /// </summary>
        static int Requests(BackendServer server, string path)
        {
            lock (server.Requests)
            {
                return server.Requests.Count(r => r.Key.StartsWith(path));
            }
        }

        /// <summary>
        /// Opens the live-agent topic as a guest and feeds the agent's form message. A non-null
        /// entitlement replaces the CUSTOM marker with a customTextBox carrying that entitlement; a
        /// null one removes the marker.
        /// </summary>
        static TestPhone AtTheForm(string entitlement = null)
        {
            var phone = TestPhone.AsGuest();
            phone.Run("tap Talk to a live agent", TestPhone.Form.Replace("CUSTOM", entitlement == null ? "" : ",\"customTextBox\":{\"entitlement\":\"" + entitlement + "\"}"));
            return phone;
        }

        [Fact]
        public void TheProductPromptListsTheServersProductsAndSendsOnlyAListedOne()
        {
            var phone = TestPhone.AsGuest();
            // Writing the start of a name into the search box lists the matching products as rows.
            phone.Run("tap Order supplies", Prompt(true), "write SearchContent Obrefen C");
            Assert.Contains("  Row: Obrefen ColorJet 500", phone.Show());

            var prompt = phone.LastOnChannel();
            // Typing text that is not on the list shows an error and sends nothing, so the last
            // channel message is still the prompt.
            phone.Run("type SearchContent Obrefen C");
            Assert.True(phone.Chat.IsErrorvisible);
            Assert.Equal(prompt, phone.LastOnChannel());

            // Picking a listed row and tapping send sends the product name with the nlp_ prefix
            // from the prompt.
            phone.Run("write SearchContent Obrefen Col", "tap Obrefen ColorJet 550", "tap imgSendButton");
            Assert.Equal("nlp_Obrefen ColorJet 550", Last(phone));

            // After a prompt with autoPopulate false, any typed text is sent with the prefix.
            phone.Run(Prompt(false), "type SearchContent It makes a loud noise");
            Assert.Equal("nlp_It makes a loud noise", Last(phone));
        }

        [Fact]
        public void TheFormIsPrefilledForASignedInUserAndItsIdentityLocked()
        {
            var phone = new TestPhone();
            // Signing in before opening the form fills the name and email fields and disables
            // them.
            phone.Run("tap Next", "tap Sign in", "tap Talk to a live agent", TestPhone.Form.Replace("CUSTOM", ""));

            var screen = phone.Show();
            Assert.Contains("Entry UserName: Ana Ruiz [] (disabled)", screen);
            Assert.Contains("Entry EmailId: ana.ruiz@example.com [] (disabled)", screen);
        }

        [Fact]
        public void TheFormChecksEachFieldBeforeSending()
        {
            var phone = AtTheForm();
            // Each field gets a value that fails its check and the problem statement is left
            // empty. Submitting then shows one error label per field and the snack bar.
            phone.Run("type UserName Ana 2", "type PhoneNumber 12345", "type EmailId ana@", "type ProductSerialNo PP3100777", "type ProblemStatement", "tap SubmitButton");

            var screen = phone.Show();
            Assert.Contains("Label UserNameError: Valid Name", screen);
            Assert.Contains("Label PhoneNumberError: Valid Phone Number", screen);
            Assert.Contains("Label EmailError: Valid Email", screen);
            Assert.Contains("Label ModelNoError: Model Number is too Short or too Long", screen);
            Assert.Contains("Label ProblemStatementErr: Please include any problem descriptions or instructions for our Support Team", screen);
            Assert.True(phone.Chat.IsSnackBarVisible);
            // No customer record for this channel has its info marked as sent, so the invalid form
            // did not reach the server.
            Assert.False(phone.Phone.Server.Customers.Values.Any(c => c.send_customer_info == "true" && c.session_id == phone.Read(() => Constants.ChannelId)));
        }

        /// <summary>
        /// With entitlement S, an unknown serial shows only the label help text and leaves Send
        /// enabled. Without an entitlement it shows Invalid Serial Number and disables Send.
        /// </summary>
        [Theory]
        [InlineData("S", "Reference the label below to confirm your serial number. Please note that your serial number may appear different than displayed here.", "Button SubmitButton: Send")]
        [InlineData(null, "Invalid Serial Number", "Button SubmitButton: Send (disabled)")]
        public void AnUnknownSerialOnlyWarnsWithSingleEntitlement(string entitlement, string message, string button)
        {
            var phone = AtTheForm(entitlement);

            phone.Run("type ProductSerialNo NOT-A-SERIAL");

            // Each dump line is trimmed so the labels match whatever indent their nesting gives
            // them.
            var screen = phone.Show().Split(Environment.NewLine).Select(l => l.Trim()).ToArray();
            Assert.Contains("Label ProductSerialNoError: " + message, screen);
            Assert.Contains(button, screen);
        }

        [Fact]
        public void TheSerialInfoAndTheModelPageHelpFillTheForm()
        {
            var phone = AtTheForm();

            // How to find it opens the serial help popup, and back closes it before the next step.
            phone.Run("tap How to find it");
            Assert.IsType<PrinterSerialPopupPage>(phone.Read(() => PopupNavigation.Instance.PopupStack.Last()));
            phone.Run("back");

            // Tapping the model field opens the search control as a page. Picking a model returns
            // to the chat with the model filled in.
            phone.Run("tap ModelNo");
            Assert.IsType<AutoSearchControl>(phone.Read(Phone.CurrentPage));
            phone.Run("write SearchContent Obrefen L", "tap Obrefen LaserLine 350");
            Assert.IsType<ChatPage>(phone.Read(Phone.CurrentPage));
            Assert.Contains("Label ModelNo: Obrefen LaserLine 350", phone.Show());
        }

        [Fact]
        public void SendingTheFormPostsItAndShowsTheQueueNoticeAndTheCallButtons()
        {
            var phone = AtTheForm();
            // FillTheForm enters valid values; after submitting, the server holds them for this
            // channel's customer.
            phone.FillTheForm();

            phone.Run("tap SubmitButton");

            var customer = phone.Phone.Server.Customers[phone.Read(() => Constants.ChannelId)];
            Assert.Equal(("true", "Ana Ruiz", "PP3100777", "Obrefen PrintPro 3100"), (customer.send_customer_info, customer.firstname, customer.product_serialnumber, customer.product_name));
            // The last chat message is the queue notice. Sending the form also enables the call
            // buttons and the video toolbar item and sets the feedback channel to LA.
            Assert.StartsWith("Thank you. Your estimated wait time is ", phone.Messages().Last().Text);
            Assert.True(phone.Chat.IsVideoEnabled && phone.Chat.IsAudioEnabled);
            Assert.Contains("ToolbarItem: video_toolbar", phone.Show());
            Assert.Equal("LA", phone.Read(() => Constants.FeedbackChannel));
        }

        /// <summary>
        /// When the wait time is not shown, the notice gives a queue position. When it is shown and
        /// the close time is 00:00, the notice starts with the agent availability text instead.
        /// </summary>
        [Theory]
        [InlineData(false, "24:00", "Thank you. You are number ")]
        [InlineData(true, "00:00", "Our live agents are available")]
        public void TheQueueNoticeFollowsTheServersAnswer(bool showWaitTime, string closes, string notice)
        {
            var settings = BackendServer.Start().Settings;
            // The settings belong to the started server, so both values are saved here and put
            // back in finally.
            var (shown, closing) = (settings.ShowEstimatedWaitTime, settings.Closes);
            try
            {
                settings.ShowEstimatedWaitTime = showWaitTime;
                settings.Closes = closes;
                var phone = AtTheForm();
                phone.FillTheForm();

                phone.Run("tap SubmitButton");

                Assert.StartsWith(notice, phone.Messages().Last().Text);
            }
            finally
            {
                (settings.ShowEstimatedWaitTime, settings.Closes) = (shown, closing);
            }
        }

        [Fact]
        public void WithoutRepliesTheChatSendsFirstTimeoutHitThenTimesOutToTheLogInPage()
        {
            var settings = BackendServer.Start().Settings;
            var (first, second) = (settings.FirstInactiveAlertMinutes, settings.SecondInactiveAlertMinutes);
            try
            {
                (settings.FirstInactiveAlertMinutes, settings.SecondInactiveAlertMinutes) = ("0", "0");
                var phone = TestPhone.AsGuest();
                // The agent reply starts the inactivity timing, and the 2.5 second wait lets the
                // first alert send FirstTimeoutHit.
                phone.Run("tap Order supplies", "agent How can I help?", "wait 2500");
                Assert.Equal("FirstTimeoutHit", Last(phone));

                // Two more seconds reach the second alert, which returns to the log-in page with a
                // Session Timeout alert; Alerts is locked while it is read.
                phone.Run("wait 2000");
                Assert.IsType<LogInPage>(phone.Read(Phone.CurrentPage));
                lock (UserDialogs.Alerts)
                {
                    Assert.Equal("Session Timeout", UserDialogs.Alerts.Last().Title);
                }
            }
            finally
            {
                (settings.FirstInactiveAlertMinutes, settings.SecondInactiveAlertMinutes) = (first, second);
            }
        }

        [Fact]
        public void AfterTheFormPeriodicMessagesGoOutUntilTheAgentTalks()
        {
            var settings = BackendServer.Start().Settings;
            var interval = settings.PeriodicMessageSeconds;
            try
            {
                // A one-second interval lets a periodic message go out within the 2.5 second wait.
                // It is sent with the nlp_ prefix and without a bot token.
                settings.PeriodicMessageSeconds = "1";
                var phone = AtTheForm();
                phone.FillTheForm();
                phone.Run("tap SubmitButton", "wait 2500");
                var periodic = JObject.Parse(phone.LastOnChannel());
                Assert.Equal("nlp_PeriodicMessageHit", (string)periodic["message"]);
                Assert.Null((string)periodic["botToken"]);

                // Once an agent joins and talks, periodic messages stop: the channel's message
                // count taken after one wait is the same after another.
                phone.Run("agent join Jane", "agent {\"message\":\"Hi, I am Jane.\",\"initiatedBy\":\"agent\",\"from\":\"Agent\",\"author\":\"Jane\"}", "wait 2500");
                var sent = Com.Twilio.Chat.ChatService.MessagesOf(Com.Twilio.Chat.ChatService.LastChannelSid).Count;
                phone.Run("wait 2500");
                Assert.Equal(sent, Com.Twilio.Chat.ChatService.MessagesOf(Com.Twilio.Chat.ChatService.LastChannelSid).Count);
            }
            finally
            {
                settings.PeriodicMessageSeconds = interval;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FeedbackIsPostedOrSkippedAndTheChatEnds(bool submit)
        {
            var phone = TestPhone.AsGuest();
            // A ShowFeedback payload opens the feedback popup. The channel id is read before the
            // chat ends so the posted feedback can be matched to it.
            phone.Run("tap Order supplies", "agent {\"payload\":{\"type\":\"ShowFeedback\",\"actions\":[[{\"actionType\":\"text\",\"actionToResponse\":\"rate\"}]]},\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\"}");
            var channel = phone.Read(() => Constants.ChannelId);

            // starBlankFour gives a rating of 4. Submit posts it with the comment, Skip posts
            // nothing, and both return to the main page with the chat emptied.
            phone.Run("tap starBlankFour", "type Tell us more about your experience (optional) Quick and friendly", submit ? "tap Submit" : "tap Skip");

            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
            lock (phone.Phone.Server.Feedback)
            {
                var posted = phone.Phone.Server.Feedback.Where(f => f.SessionId == channel).ToList();
                Assert.Equal(submit ? 1 : 0, posted.Count);
                Assert.All(posted, f => Assert.Equal((4, "Quick and friendly"), (f.CustomerRating, f.FeedbackComment)));
            }
            Assert.Empty(phone.Messages());
        }

        [Fact]
        public void AnArticleOpensInTheAppAndItsClickAndViewAreReported()
        {
            var phone = TestPhone.AsGuest();
            var server = phone.Phone.Server;
            phone.Run("tap Order supplies", "agent {\"payload\":{\"type\":\"article_list\",\"actions\":[[{\"actionType\":\"article\",\"actionHeader\":\"Replace the toner\",\"actionUrl\":\"http://127.0.0.1:5150/kb/toner\",\"contentIDValue\":\"42\"}]]},\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\"}");
            // The request counts are taken before the tap, so the check below measures only the
            // requests the tap causes.
            var (clicks, views) = (Requests(server, "/api/analytics/click"), Requests(server, "/api/analytics/view"));

            // Tapping the article opens it in an in-app web view and reports one click and one
            // view. The view carries the article address as its location.
            phone.Run("tap Replace the toner");

            Assert.Contains("WebView webView: http://127.0.0.1:5150/kb/toner", phone.Show());
            Assert.Equal((clicks + 1, views + 1), (Requests(server, "/api/analytics/click"), Requests(server, "/api/analytics/view")));
            Assert.Equal("http://127.0.0.1:5150/kb/toner", (string)server.Analytics["view"].Last()["location"]);
            phone.Run("back");
            // Back in the chat, the article link shows as visited.
            Assert.Contains("Link: Replace the toner (visited)", phone.Show());
        }

        [Fact]
        public void EachGalleryShowsItsOwnImagesFromTheServerAndATapSendsTheLabel()
        {
            var phone = TestPhone.AsGuest();
            const string Gallery = "agent {\"payload\":{\"type\":\"image_gallery\",\"actions\":[[{\"actionUrl\":\"http://127.0.0.1:5150/api/gallery/NAME.png\",\"actionLabel\":\"NAME\"}]]},\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\"}";
            var before = Requests(phone.Phone.Server, "/api/gallery/");
            phone.Run("tap Order supplies");
            // The list's ItemsSource is cleared while both galleries arrive and set again
            // afterwards, so the cells are built once both messages exist; each gallery must still
            // show its own image.
            phone.Read(() => ((ChatPage)Phone.CurrentPage()).ChatListProperty.ItemsSource = null);
            phone.Run(Gallery.Replace("NAME", "ColorJet500"), Gallery.Replace("NAME", "LaserLine300"));
            phone.Read(() => ((ChatPage)Phone.CurrentPage()).ChatListProperty.ItemsSource = phone.Chat.Messages);
            var screen = phone.Show();
            phone.Run("show");

            Assert.Contains("ImageButton imgButton: ColorJet500", screen);
            Assert.Contains("ImageButton imgButton: LaserLine300", screen);
            // Exactly two gallery image requests reach the server, one for each gallery.
            Assert.Equal(before + 2, Requests(phone.Phone.Server, "/api/gallery/"));

            phone.Run("tap ColorJet500");
            Assert.Equal("nlp_ColorJet500", Last(phone));
        }

        [Fact]
        public void APickedPhotoIsPreviewedSentAndOpenedFromItsBubble()
        {
            var phone = TestPhone.AsGuest();
            phone.Run("tap Order supplies", "agent join Jane", "agent {\"message\":\"Send a photo?\",\"initiatedBy\":\"agent\",\"from\":\"Agent\",\"author\":\"Jane\"}");

            // The photo step sets the picture the picker returns. The attachment icon shows it as
            // a preview, and the tick sends it.
            phone.Run("photo /tmp/printer.png", "tap AttachmentIcon");
            Assert.Contains("Image galleryImage: /tmp/printer.png", phone.Show());
            phone.Run("tap Tick_image.png");

            // The sent photo appears as a link bubble, and the link text is what goes out on the
            // channel.
            Assert.Contains("Link: Click here to view image", phone.Show());
            Assert.Equal("Click here to view image", (string)JObject.Parse(phone.LastOnChannel())["message"]);

            phone.Run("tap Click here to view image");
            // Opening the link shows the sent image from its original path.
            Assert.Contains("Image sentImage: /tmp/printer.png", phone.Show());

            // The chat opened again draws the photo's bubble again.
            phone.Run("back", "back", "tap Clear a paper jam");
            Assert.Contains("Link: Click here to view image", phone.Show());

            // A photo in a later chat of the session gets its link too.
            phone.Run("tap PowerIcon", "tap Start over", "tap Clear a paper jam", "agent {\"message\":\"Another?\",\"initiatedBy\":\"agent\",\"from\":\"Agent\",\"author\":\"Jane\"}");
            phone.Run("photo /tmp/printer.png", "tap AttachmentIcon", "tap Tick_image.png");
            Assert.Contains("Link: Click here to view image", phone.Show());
        }
    }
}
