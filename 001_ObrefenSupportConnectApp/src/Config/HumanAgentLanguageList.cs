/*
 * Plain data shapes for a per-country language list. Each country has a code, a name and a list of
 * supported languages, and each language carries a code, a human-agent value, a digital-agent
 * value and an integer priority.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Config
{
    public class HumanAgentLanguageList
    {
        public List<HumanAgentLanguage> HumanAgentLanguage { get; set; }

    }

    public class HumanAgentLanguage
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public List<SupportedLanguage> SupportedLanguages { get; set; }
    }

    public class SupportedLanguage
    {
        public string LanguageCode { get; set; }
        public string HumanAgentLanguage { get; set; }
        public string DigitalAgentLanguage { get; set; }
        public int LanguagePriority { get; set; }
    }
}
