/*
 * Names the two sign-in mechanisms a caller can choose from.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public enum AuthMechanism
    {
        Forgerock,
        AzureB2C
    }
}
