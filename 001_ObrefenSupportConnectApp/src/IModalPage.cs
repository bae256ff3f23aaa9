/*
 * Contract that lets a modal page be closed through one Dismiss call.
 */
namespace Obrefen.Support.ConnectApp
{
    public interface IModalPage
    {
        void Dismiss();
    }
}
