/*
 * Checks how the chat page starts, and how it renders and answers each kind of incoming message.
 * The message kinds are bot text, buttons, articles, galleries, forms, feedback, periodic notices
 * and live-agent text. Each test opens a topic as a guest and injects messages through Run with
 * the agent step. It then inspects the message list, the chat view model, the list's cells or the
 * last message sent on the channel. Bot messages come from one JSON template whose TYPE and
 * ACTIONS markers are replaced. Some tests add a customTextBox by replacing the template's final
 * closing braces.
 */
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// ACTIONS sits inside a nested array, so callers pass one or more comma-separated action
        /// objects as raw JSON.
        /// </summary>
        const string Bot = "{\"from\":\"VirtualAgent\",\"botPrefix\":\"nlp_\",\"payload\":{\"type\":\"TYPE\",\"actions\":[[ACTIONS]]}}";

        static string BotMessage(string type, string actions) => Bot.Replace("TYPE", type).Replace("ACTIONS", actions);

        /// <summary>
        /// Opens the given topic as a guest; the topic text becomes the first message sent.
        /// </summary>
        static TestPhone InChat(string topic = "Order supplies")
        {
            var phone = TestPhone.AsGuest();
            phone.Run("tap " + topic);
            return phone;
        }

        [Fact]
        public void ATopicStartsTheChatWithTheGreetingAndSendsItAsTheFirstMessage()
        {
            var phone = InChat();
            var server = phone.Phone.Server;

            var messages = phone.Messages();
            // The list holds a time row, the bot greeting and the topic as the user's own message,
            // in that order.
            Assert.Equal(new[] { "Time", "VirtualAgent", "Me" }, messages.Select(m => m.User));
            Assert.Equal("Hi Guest User! I am the Obrefen Virtual Agent. How can I help you today?", messages[1].Text);
            Assert.Equal("Order supplies", messages[2].Text);
            // No loading indicator is left showing once the chat has opened.
            Assert.Null(UserDialogs.Loading);

            // The first message asks for the greeting, is marked as initiated by mobile and
            // carries a bot token. The server then records the channel as a customer, and the
            // first timeout minutes are stored in preferences.
            var request = JObject.Parse(phone.LastOnChannel());
            Assert.Equal("Order supplies", (string)request["message"]);
            Assert.Equal("true", (string)request["requireGreetingMsg"]);
            Assert.Equal("mobile", (string)request["initiatedBy"]);
            Assert.False(string.IsNullOrEmpty((string)request["botToken"]));
            Assert.True(server.Customers.ContainsKey(phone.Read(() => Constants.ChannelId)));
            Assert.Equal(phone.Phone.Server.Settings.FirstInactiveAlertMinutes, Preferences.Get("FirstTimeout", "", Constants.UserLevelSettings));
        }

        [Fact]
        public void TypedTextIsSentWithTheBotPrefixTheLastBotMessageGave()
        {
            var phone = InChat();
            // The template has one }} at its very end, so the replace puts customTextBox at the
            // top level after payload: ...]]}} becomes ...]]},"customTextBox":{...}}.
            phone.Run("agent " + BotMessage("text_msg", "{\"actionType\":\"text\",\"actionLabel\":\"Tell me more.\"}").Replace("}}", "},\"customTextBox\":{\"showMessageboxName\":true}}"));

            phone.Run("type chatTextInput The toner is empty", "tap SendIcon");

            // The typed text goes out with the nlp_ prefix from the last bot message. The request
            // also carries the guest's country, language and a username starting Guest User_.
            Assert.Equal(("Me", "The toner is empty"), (phone.Messages().Last().User, phone.Messages().Last().Text));
            var request = JObject.Parse(phone.LastOnChannel());
            Assert.Equal("nlp_The toner is empty", (string)request["message"]);
            Assert.Equal("false", (string)request["requireGreetingMsg"]);
            Assert.Equal("USA", (string)request["country"]);
            Assert.Equal("en", (string)request["language"]);
            Assert.StartsWith("Guest User_", (string)request["username"]);
        }

        [Fact]
        public void TextMessagesShowTheirTextAndATextBoxPromptAddsTheProductSearch()
        {
            var phone = InChat();

            phone.Run("agent " + BotMessage("text_msg", "{\"actionType\":\"text\",\"actionLabel\":\"Hello.\"},{\"actionType\":\"transfer_info\",\"actionLabel\":\"Which product?\"}")
                .Replace("}}", "},\"customTextBox\":{\"showTextboxName\":true,\"autoPopulate\":true,\"textBoxValue\":\"Obrefen\"}}"));

            // The two-action message adds two rows after the first three, and each row shows both
            // labels joined by a newline. Only the second row is marked Message2.
            var last = phone.Messages().Skip(3).ToArray();
            Assert.Equal(2, last.Length);
            Assert.All(last, m => Assert.Equal("Hello.\nWhich product?", m.Text));
            Assert.Equal(MessageSequence.Message2, ((TextMessageResponse)last[1].AgentResponse).MessageSequencePosition);
            Assert.NotEqual(MessageSequence.Message2, ((TextMessageResponse)last[0].AgentResponse).MessageSequencePosition);
            // The text box prompt with autoPopulate turns on the product search, prefilled with
            // textBoxValue.
            Assert.True(phone.Chat.ShouldDisplayProductSearch);
            Assert.Equal("Obrefen", phone.Chat.ProductSearched);
            Assert.Contains("Entry SearchContent: Obrefen", phone.Show());
        }

        [Fact]
        public void ButtonsSendTheirResponseOnceAndDisappear()
        {
            var phone = InChat();
            // A text_as_btn action becomes a button that sends its actionToResponse, not its
            // label, with the prefix. After the tap the button is gone.
            phone.Run("agent " + BotMessage("text_and_button", "{\"actionType\":\"text\",\"actionLabel\":\"Which one?\"},{\"actionType\":\"text_as_btn\",\"actionLabel\":\"ColorJet\",\"actionToResponse\":\"colorjet\"}"));
            Assert.Contains("  Button: ColorJet", phone.Show());

            phone.Run("tap ColorJet");

            Assert.Equal("nlp_colorjet", (string)JObject.Parse(phone.LastOnChannel())["message"]);
            Assert.DoesNotContain("Button: ColorJet", phone.Show());
        }

        [Fact]
        public void ArticlesGalleriesAndFormsGetTheirOwnCells()
        {
            var phone = InChat();

            phone.Run("agent " + BotMessage("article_list", "{\"actionType\":\"article\",\"actionHeader\":\"Replace the toner\",\"actionUrl\":\"http://kb/1\"}"),
                "agent " + BotMessage("image_gallery", "{\"actionUrl\":\"http://127.0.0.1:5150/api/gallery/ColorJet500.png\",\"actionLabel\":\"ColorJet 500\",\"actionToResponse\":\"ColorJet 500\"}"),
                "agent " + BotMessage("form", "{\"actionType\":\"text\",\"actionToResponse\":\"form shown\"}"));

            // Only the first three templated cells are compared, by type name. The gallery label
            // is also exposed through ButtonImageInfo, and the form message sets
            // IsNoSessionTimeout.
            var cells = phone.Read(() => ((ChatPage)Phone.CurrentPage()).ChatListProperty.TemplatedItems.Take(3).Select(c => c.GetType().Name).ToArray());
            Assert.Equal(new[] { "UserInfoViewCell", "TextWithImageViewCell", "HyperLinkArticalsViewCell" }, cells);
            Assert.Equal("ColorJet 500", phone.Chat.ButtonImageInfo.Single().LabelTxt);
            Assert.True(phone.Chat.IsNoSessionTimeout);
        }

        [Fact]
        public void FeedbackOpensItsPopupAndAPeriodicMessageShowsAsAWaitNotice()
        {
            var phone = InChat();

            // A periodic whisper message is shown as the user's own row, with its actionToResponse
            // text and the wait-time flag set.
            phone.Run("agent " + BotMessage("periodic_whisper_message", "{\"actionType\":\"text\",\"actionToResponse\":\"An agent will be with you shortly.\"}"));
            var notice = phone.Messages().Last();
            Assert.Equal(("Me", "An agent will be with you shortly.", true), (notice.User, notice.Text, notice.DisplayWaitTime));

            // ShowFeedback opens the feedback popup, and back closes it before the test ends.
            phone.Run("agent " + BotMessage("ShowFeedback", "{\"actionType\":\"text\",\"actionToResponse\":\"rate us\"}"));
            Assert.IsType<FeedBackView>(phone.Read(() => PopupNavigation.Instance.PopupStack.Last()));
            phone.Run("back");
        }

        [Fact]
        public void LiveAgentsTalkInPlainTextOrJsonAndLaterAgentsGetAnotherColour()
        {
            var phone = InChat();

            // A non-JSON agent text is shown under the default live-agent name, and a JSON agent
            // message under its author.
            phone.Run("agent Hello from support", "agent join Jane", "agent {\"message\":\"Hi, I am Jane.\",\"initiatedBy\":\"agent\",\"from\":\"Agent\",\"author\":\"Jane\"}");

            var messages = phone.Messages();
            Assert.Equal(("Obrefen Live Agent", "Hello from support"), (messages[3].User, messages[3].Text));
            Assert.Equal(("Jane", "Hi, I am Jane."), (messages[4].User, messages[4].Text));
            // The greeting bubble is Red and the later agent's is Blue. With two users in the
            // channel the attachment option appears.
            Assert.Equal("Red", messages[1].ChatBubbleColor);
            Assert.Equal("Blue", messages[4].ChatBubbleColor);
            Assert.True(phone.Chat.ShouldDisplayAttachment);
            Assert.Equal(2, phone.Read(() => phone.Chat.TwilioTextChatService.UserCount));
        }

        [Fact]
        public void EchoesEmptyMessagesAndBadArticlesAreDropped()
        {
            var phone = InChat();
            var count = phone.Messages().Length;

            // An echo carrying a bot token, an empty message and an article list with no article
            // action each add no row.
            phone.Run("agent {\"message\":\"x\",\"botToken\":\"abc\",\"botPrefix\":\"nlp_\"}", "agent ",
                "agent " + BotMessage("article_list", "{\"actionType\":\"text\",\"actionLabel\":\"not an article\"}"));

            Assert.Equal(count, phone.Messages().Length);
        }

        [Fact]
        public void TransferSendsTheRequestUnlessAPromptIsUnansweredAndStartOverReturnsHome()
        {
            var phone = InChat();
            // Transfer from the power menu sends the prefixed transfer request.
            phone.Run("tap PowerIcon", "tap Transfer to a Live Agent");
            Assert.Equal("nlp_agent transfer", (string)JObject.Parse(phone.LastOnChannel())["message"]);

            phone.Run("agent " + BotMessage("text_msg", "{\"actionType\":\"text\",\"actionLabel\":\"Which product?\"}").Replace("}}", "},\"customTextBox\":{\"showTextboxName\":true,\"autoPopulate\":true}}"));
            // While a text box prompt is unanswered, the transfer is refused and the chat shows an
            // error instead.
            phone.Run("tap PowerIcon", "tap Transfer to a Live Agent");
            Assert.True(phone.Chat.IsErrorvisible);
            Assert.Equal("Please ensure the following are properly selected or have been entered: Serial Number, or Model Number. Ensure your input field information is entered before attempting to attach a file.", phone.Chat.ErrorMessage);

            phone.Run("tap PowerIcon", "tap Start over");
            Assert.IsType<MainPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void ReopeningTheChatSendsANewFirstMessageOnTheSameChannel()
        {
            var phone = InChat();
            var channel = Com.Twilio.Chat.ChatService.LastChannelSid;

            // Going back and picking another topic keeps LastChannelSid unchanged, and the new
            // topic is sent as the new first message.
            phone.Run("back", "tap Clear a paper jam");

            Assert.Equal(channel, Com.Twilio.Chat.ChatService.LastChannelSid);
            Assert.Equal("Clear a paper jam", (string)JObject.Parse(phone.LastOnChannel())["message"]);
            Assert.Equal("Clear a paper jam", phone.Messages().Last().Text);
        }
    }
}
