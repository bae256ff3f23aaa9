/*
 * Tests how ResponseFactory turns a deserialized bot message into a typed response: which payload
 * type gives which class, which types give null, and how each class reads the payload's actions,
 * an array of action rows. Messages are written as JSON and passed through JsonConvert, so the
 * model's JSON property names are exercised along with the factory.
 */
using System;
using Newtonsoft.Json;
using Obrefen.Support.ConnectApp.Message.Response;
using Obrefen.Support.ConnectApp.Models;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class ResponseFactoryTests
    {
        static MessageResponse Bot(string json) => JsonConvert.DeserializeObject<MessageResponse>(json);

        /// <summary>
        /// Wraps the type and the raw actions JSON in a message from VirtualAgent; the type is
        /// concatenated without escaping, so it must not contain quotes.
        /// </summary>
        static MessageResponse Payload(string type, string actions) =>
            Bot("{\"from\":\"VirtualAgent\",\"payload\":{\"type\":\"" + type + "\",\"actions\":" + actions + "}}");

        [Theory]
        [InlineData("form", typeof(DisplayFormResponse))]
        [InlineData("ShowFeedback", typeof(FeedbackAction))]
        [InlineData("periodic_whisper_message", typeof(PeriodicMessageResponse))]
        [InlineData("image_gallery", typeof(ImageGalleryResponse))]
        [InlineData("text_and_button", typeof(TextButtonMessageResponse))]
        [InlineData("text_msg", typeof(TextMessageResponse))]
        public void EachPayloadTypeGetsItsResponse(string type, Type expected)
        {
            // A single text action is enough for every listed type, and From is copied from the
            // message into the response.
            var response = new ResponseFactory().GetAgentResponse(Payload(type, "[[{\"actionType\":\"text\",\"actionLabel\":\"Hi\",\"actionToResponse\":\"hi\"}]]"));

            Assert.IsType(expected, response);
            Assert.Equal("VirtualAgent", response.From);
        }

        [Theory]
        [InlineData("pick_list")]
        [InlineData("no_such_type")]
        [InlineData("")]
        public void PickListUnknownAndEmptyTypesGiveNoResponse(string type)
        {
            // pick_list gives null just like an unknown or empty type.
            Assert.Null(new ResponseFactory().GetAgentResponse(Payload(type, "[[]]")));
        }

        [Fact]
        public void TextMessageJoinsTextAndTransferLabelsAndReadsTheTextBox()
        {
            // The actions span two rows: the text_as_btn label is left out, while the text and
            // transfer_info labels are joined across rows with "\n"; customTextBox supplies
            // ShowTextBox and AutoPopulate.
            var message = Bot("{\"payload\":{\"type\":\"text_msg\",\"actions\":[[{\"actionType\":\"text\",\"actionLabel\":\"Hi\"},{\"actionType\":\"text_as_btn\",\"actionLabel\":\"skip\"}],[{\"actionType\":\"transfer_info\",\"actionLabel\":\"Pick one\"}]]},"
                + "\"customTextBox\":{\"showTextboxName\":true,\"autoPopulate\":true}}");

            var response = (TextMessageResponse)new ResponseFactory().GetAgentResponse(message);

            Assert.Equal("Hi\nPick one", response.Text);
            Assert.True(response.ShowTextBox);
            Assert.True(response.AutoPopulate);
        }

        [Fact]
        public void TextAndButtonSplitsLabelsFromButtons()
        {
            // Text labels form Text, the text_as_btn action becomes a button carrying both its
            // label and its response, and the article action is dropped without error.
            var response = (TextButtonMessageResponse)new ResponseFactory().GetAgentResponse(Payload("text_and_button",
                "[[{\"actionType\":\"text\",\"actionLabel\":\"Choose\"},{\"actionType\":\"text_as_btn\",\"actionLabel\":\"Printer\",\"actionToResponse\":\"printer\"},{\"actionType\":\"article\",\"actionLabel\":\"dropped\"}]]"));

            Assert.Equal("Choose", response.Text);
            var button = Assert.Single(response.Buttons);
            Assert.Equal("Printer", button.Action.ActionLabel);
            Assert.Equal("printer", button.Action.ActionToResponse);
        }

        [Fact]
        public void ImageGalleryKeepsEveryImageInOrder()
        {
            // Each row becomes one gallery entry in row order; ActionToResponse is "one", the
            // value on the first image, since the second image has none.
            var response = (ImageGalleryResponse)new ResponseFactory().GetAgentResponse(Payload("image_gallery",
                "[[{\"actionUrl\":\"http://a/1.png\",\"actionLabel\":\"One\",\"actionToResponse\":\"one\"}],[{\"actionUrl\":\"http://a/2.png\",\"actionLabel\":\"Two\"}]]"));

            Assert.Equal(new[] { "One", "Two" }, response.ButtonImageList.ConvertAll(b => b.LabelTxt));
            Assert.Equal("http://a/2.png", response.ButtonImageList[1].URL);
            Assert.Equal("one", response.ActionToResponse);
        }

        [Fact]
        public void ArticleListMakesAnAnalyticsRecordPerArticle()
        {
            // The article's language is read from the DebugCountryCode preference, which is set
            // here so the expected value is known.
            Xamarin.Essentials.Preferences.Set("DebugCountryCode", "DEU");
            var title = new string('t', 60);
            var response = (HyperLinkArticalMessageResponse)new ResponseFactory().GetAgentResponse(Payload("article_list",
                "[[{\"actionType\":\"article\",\"actionHeader\":\"" + title + "\",\"actionUrl\":\"http://kb/1\",\"contentIDValue\":\"42\"}]]"));

            var article = Assert.Single(response.articalListActions);
            // A 60-character header is cut to its first 49 characters plus "...", 52 characters in
            // all.
            Assert.Equal(title.Substring(0, 49) + "...", article.documentShortTitle);
            Assert.Equal("http://kb/1", article.documentUrl);
            Assert.Equal("42", article.contentIDValue);
            Assert.Equal("DEU", article.language);
        }

        [Fact]
        public void ArticleListWithANonArticleActionThrows()
        {
            var message = Payload("article_list", "[[{\"actionType\":\"text\",\"actionLabel\":\"not an article\"}]]");

            // A non-article action inside an article_list throws NotSupportedException, and the
            // exception's message is the action's type.
            var error = Assert.Throws<NotSupportedException>(() => new ResponseFactory().GetAgentResponse(message));
            Assert.Equal("text", error.Message);
        }
    }
}
