/*
 * Log levels, whose underlying values run from All at zero to Error at four.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum LogLevel
    {
        All,
        Debug,
        Info,
        Warning,
        Error
    }
}
