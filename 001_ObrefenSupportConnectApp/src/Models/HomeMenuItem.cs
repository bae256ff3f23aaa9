/*
 * Holds one home menu entry: a MenuItemType id, title, icon name, text colour and font family, all
 * settable after construction.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }

        public string Imageicon { get; set; }

        public string TextForegroundColor { get; set; }

        public string FontFamily { get; set; }

        public HomeMenuItem() { }
    }
}
