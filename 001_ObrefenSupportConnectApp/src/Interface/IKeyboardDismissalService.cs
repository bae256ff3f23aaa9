/*
 * Contract for a platform service that hides the on-screen keyboard.
 */
namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
