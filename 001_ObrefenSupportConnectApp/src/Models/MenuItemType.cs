/*
 * Identifies the six menu entries, from Home through Chat.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum MenuItemType
    {
        Home,
        Preferences,
        HowToUse,
        About,
        LogOut,
        Chat
    }
}
