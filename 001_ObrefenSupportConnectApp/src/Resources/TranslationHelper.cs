namespace Obrefen.Support.ConnectApp.Resources
{
    using System.Globalization;

    /// <summary>
    /// Translation helper class.
    /// </summary>
    public static class TranslationHelper
    {
        /// <summary>
        /// Contains translation for a string based on key.
        /// </summary>
        /// <param name="key">It might be string.</param>
        /// <param name="currentCulture">It might be culture info.</param>
        /// <returns>It returns the translation string.</returns>
        public static string Translate(string key, CultureInfo currentCulture)
        {
            // Looks up the key in the neutral AppResources table for the given culture, so the
            // .NET fallback to parent and neutral cultures applies; returns null for an unknown
            // key.
            return AppResources.ResourceManager.GetString(key, currentCulture);
        }
    }
}
