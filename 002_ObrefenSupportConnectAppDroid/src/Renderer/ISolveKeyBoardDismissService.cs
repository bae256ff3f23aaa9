/*
 * Hides the soft keyboard for the current activity's window when shared code asks for keyboard
 * dismissal.
 */
[assembly: Xamarin.Forms.Dependency(typeof(Obrefen.Support.ConnectApp.Droid.Renderer.ISolveKeyBoardDismissService))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    using Android.Views.InputMethods;
    using Plugin.CurrentActivity;
    using Xamarin.Forms;
    using Obrefen.Support.ConnectApp.Droid.Renderer;
    using Obrefen.Support.ConnectApp.Interface;
    public class ISolveKeyBoardDismissService : IKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            var inputManager = InputMethodManager.FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext);
            // NotAlways hides the keyboard unless it was opened with the forced flag.
            inputManager.HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }
    }
}
