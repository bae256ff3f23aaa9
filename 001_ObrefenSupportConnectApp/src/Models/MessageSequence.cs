/*
 * Two-value sequence marker: Message1 is zero and Message2 is one.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum MessageSequence
    {
        Message1,
        Message2
    }
}
