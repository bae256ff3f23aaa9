/*
 * Tests three static helpers of HelperApi: mapping a name to a ResponseType, deciding whether text
 * is a JSON object, and pulling URLs out of free text. Each case passes literal input and compares
 * the direct return value, so no phone or server is started.
 */
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Helpers;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class HelperApiTests
    {
        [Theory]
        [InlineData("article_list", ResponseType.article_list)]
        [InlineData("videoDecline", ResponseType.videoDecline)]
        [InlineData("Form", ResponseType.invalid)]
        [InlineData(null, ResponseType.invalid)]
        public void GetResponseTypeMatchesTheExactName(string value, ResponseType expected)
        {
            Assert.Equal(expected, HelperApi.GetResponseType(value));
        }

        [Theory]
        [InlineData("{\"initiatedBy\":\"agent\"}", true)]
        [InlineData("[1,2]", false)]
        [InlineData("Hello agent", false)]
        [InlineData(null, false)]
        public void OnlyAJsonObjectIsValidJson(string text, bool expected)
        {
            Assert.Equal(expected, HelperApi.IsValidJson(text));
        }

        [Fact]
        public void GetUrlsFindsSchemeAndBareAddresses()
        {
            var urls = HelperApi.GetUrls("See https://support.example/a?b=1 or www.example.com, thanks");

            Assert.Equal(new[] { "https://support.example/a?b=1", "www.example.com" }, urls);
        }
    }
}
