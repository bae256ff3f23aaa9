/*
 * Contract exposing app configuration and environment name, plus a reload operation.
 */
namespace Obrefen.Support.ConnectApp
{
    public interface IConfigurationManager
    {
        AppConfig AppConfig { get; set; }
        string Environment { get; set; }
        void ReloadConfig();
    }
}
