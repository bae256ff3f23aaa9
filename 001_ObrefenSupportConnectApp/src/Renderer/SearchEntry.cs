/*
 * A plain subclass of the Xamarin.Forms Entry that adds no members.
 */
namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    /// <summary>
    /// Search entry.
    /// </summary>
    public class SearchEntry : Entry
    {
        public SearchEntry()
        {
        }
    }
}
