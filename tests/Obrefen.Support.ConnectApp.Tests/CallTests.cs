/*
 * Drives a simulated phone through audio and video calls with a live agent. The tests check what
 * the app sends on the chat channel, which page opens and how the chat's call indicators change.
 * Each test builds its own TestPhone and feeds it scripted steps through Run, such as taps, back
 * and injected agent messages. It then parses the last channel message as JSON and reads app state
 * through Read. Room names are compared as a fixed prefix followed by the call type and the
 * channel id, so the channel id is read back after the chat has started.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Obrefen.Support.ConnectApp.Host;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class CallTests
    {
        /// <summary>
        /// Reads the channel id from Constants inside Read; the expected room names end with it.
        /// </summary>
        static string Channel(TestPhone phone) => phone.Read(() => Constants.ChannelId);

        /// <summary>
        /// Resolves the registered video service so the test can check its call state and room
        /// name.
        /// </summary>
        static ITwilioVideoChat Video(TestPhone phone) => phone.Read(() => DependencyService.Resolve<ITwilioVideoChat>());

        [Fact]
        public void ACustomerVideoCallOpensItsPageShowsItsBarInTheChatAndEndsWithTheAgentsText()
        {
            var phone = TestPhone.WithALiveAgent();

            // Continue confirms the prompt that the video toolbar item opens, and the request it
            // sends becomes the last message on the channel.
            phone.Run("tap video_toolbar", "tap Continue");

            var request = JObject.Parse(phone.LastOnChannel());
            // The room name is the prefix, then the call type, then the channel id: a channel C1
            // gives iSolveWebChannelvideoC1.
            Assert.Equal(("video", "iSolveWebChannelvideo" + Channel(phone)), ((string)request["type"], (string)request["roomName"]));
            Assert.IsType<VideoChatPage>(phone.Read(Phone.CurrentPage));

            // Going back from the call page leaves the call running, and the chat shows that with
            // both the floating bar and the snack bar.
            phone.Run("back");
            Assert.True(phone.Chat.IsFloatingBarVisible && phone.Chat.IsSnackBarVisible);
            // The three spaces in the shown text are replaced by two dots before comparing, so the
            // expected string ends in two dots.
            Assert.Equal("Initializing Video Chat..", phone.Chat.SnakcBarText.Replace("   ", ".."));

            // An agent text message reading Video ended ends the call: the service's in-progress
            // flag clears and the floating bar hides.
            phone.Run("agent {\"payload\":{\"type\":\"text_msg\",\"actions\":[[{\"actionType\":\"text\",\"actionLabel\":\"Video ended\"}]]},\"from\":\"Jane\",\"botPrefix\":\"\"}");
            Assert.False(Video(phone).IsVideoCallInprogress);
            Assert.False(phone.Chat.IsFloatingBarVisible);
        }

        [Fact]
        public void ACustomerAudioCallOfItsOwnOpensTheAudioPageAndNoStaysInTheChat()
        {
            var phone = TestPhone.WithALiveAgent();
            // Audio over video is turned off so the audio toolbar item asks for a plain audio call
            // with its own page.
            phone.Read(() => phone.Chat.AudioOverVideoEnabled = false);

            phone.Run("tap audio_toolbar");
            // The prompt shows a checked checkbox; the last channel message is kept so the test
            // can prove that No sends nothing.
            Assert.Contains("CheckBox: [x]", phone.Show());
            var before = phone.LastOnChannel();
            phone.Run("tap No");
            Assert.Equal(before, phone.LastOnChannel());
            Assert.IsType<ChatPage>(phone.Read(Phone.CurrentPage));

            // A second try answered Yes sends the audio request, opens the audio page and marks
            // the audio call in progress.
            phone.Run("tap audio_toolbar", "tap Yes");

            var request = JObject.Parse(phone.LastOnChannel());
            Assert.Equal(("audio", "iSolveWebChannelaudio" + Channel(phone)), ((string)request["type"], (string)request["roomName"]));
            Assert.IsType<AudioCallPage>(phone.Read(Phone.CurrentPage));
            Assert.True(phone.Read(() => DependencyService.Resolve<ITwilioAudioCall>().IsAudioCallInprogress));
        }

        [Fact]
        public void AnAgentsVideoInviteIsJoinedAndAnAudioInviteDeclinedWithTheDeclineMessage()
        {
            var phone = TestPhone.WithALiveAgent();

            phone.Run("agent {\"roomName\":\"iSolveWebChannelvideoROOM42\",\"author\":\"Jane\",\"type\":\"video\",\"from\":\"Agent\"}");
            // The expected popup heading still holds the %agentName% placeholder as written.
            Assert.Equal("%agentName% would like to connect with you using video chat.", phone.Read(() => ((Label)PopupNavigation.Instance.PopupStack.Last().FindByName("PopupHeading")).Text));
            phone.Run("tap Continue");
            Assert.IsType<VideoChatPage>(phone.Read(Phone.CurrentPage));
            // Joining an invite uses the room name from the invite as given, not one built from
            // the channel id.
            Assert.Equal("iSolveWebChannelvideoROOM42", Video(phone).RoomName);
            phone.Run("tap End call");
            // Ending the call sends a message whose text is Audio/Video ended once any nlp_ prefix
            // is removed, so the check holds whatever bot prefix is in effect.
            Assert.Equal("Audio/Video ended", ((string)JObject.Parse(phone.LastOnChannel())["message"]).Replace("nlp_", ""));

            phone.Read(() => phone.Chat.AudioOverVideoEnabled = false);
            // With audio over video off, No declines the audio invite, and the decline carries the
            // customer and product details the TestPhone set up.
            phone.Run("agent {\"roomName\":\"iSolveWebChannelaudioCONF7\",\"author\":\"Jane\",\"type\":\"audio\",\"from\":\"Agent\"}", "tap No");

            var decline = JObject.Parse(phone.LastOnChannel());
            Assert.Equal(("audioDecline", "Customer", "mobile", "Ana Ruiz", "Obrefen PrintPro 3100"),
                ((string)decline["type"], (string)decline["from"], (string)decline["initiatedBy"], (string)decline["firstname"], (string)decline["product_name"]));
            Assert.IsType<ChatPage>(phone.Read(Phone.CurrentPage));
        }

        [Fact]
        public void TheCallButtonsHideWhileMoreThanTwoAreInTheChannel()
        {
            var phone = TestPhone.WithALiveAgent();
            // With one agent in the channel, both call buttons are enabled.
            Assert.True(phone.Chat.IsVideoEnabled && phone.Chat.IsAudioEnabled);

            // A further participant joining disables both buttons and removes every toolbar item
            // from the dump; leaving brings them back.
            phone.Run("agent join Max");
            Assert.False(phone.Chat.IsVideoEnabled || phone.Chat.IsAudioEnabled);
            Assert.DoesNotContain("ToolbarItem", phone.Show());

            phone.Run("agent leave Max");
            Assert.True(phone.Chat.IsVideoEnabled && phone.Chat.IsAudioEnabled);
            Assert.Contains("ToolbarItem: video_toolbar", phone.Show());
        }
    }
}
