/*
 * Static helpers for chat handling: mapping text to a ResponseType, pulling link-like substrings
 * out of text, and checking whether a string parses as a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Services.Helpers
{
    public class HelperApi
    {
        /// <summary>
        /// Every read makes a new GUID string, so a caller that needs one stable id must keep the
        /// value.
        /// </summary>
        public static string ChannelId => Guid.NewGuid().ToString();
        public static ResponseType GetResponseType(string value)
        {
            ResponseType result;
            try
            {
                // Matching is case-sensitive; text that names no member leaves result at
                // default(ResponseType), the member whose value is zero.
                Enum.TryParse(value, out result);
            }
            catch (Exception)
            {
                result = ResponseType.invalid;
            }
            return result;
        }

        public static List<string> GetUrls(string text)
        {
            List<string> urlList = new List<string>();
            // Matches runs that begin with http, https or ftp followed by ://, or with letters or
            // digits followed by a dot, and stops before trailing punctuation such as a final
            // period or comma.
            MatchCollection matches = Regex.Matches(text, @"(?:(?:https?|ftp):\/\/|\b(?:[a-z\d]+\.))(?:(?:[^\s()<>]+|\((?:[^\s()<>]+|(?:\([^\s()<>]+\)))?\))+(?:\((?:[^\s()<>]+|(?:\(?:[^\s()<>]+\)))?\)|[^\s`!()\[\]{};:'"".,<>?«»“”‘’]))?");
            foreach (Match match in matches)
            {
                urlList.Add(match.Value);
            }
            return urlList;
        }

        public static bool IsValidJson(string response)
        {
            bool result = false;
            try
            {
                // Only a top-level object counts. JObject.Parse throws for arrays, scalars and
                // malformed text, so for example "[1,2]" returns false.
                var obj = JObject.Parse(response);
                if (obj != null)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
