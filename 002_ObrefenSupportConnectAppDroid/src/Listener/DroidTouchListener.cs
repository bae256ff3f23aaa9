using Android.Views;

namespace Obrefen.Support.ConnectApp.Droid.Listener
{
    /// <summary>
    /// Keeps a scrolling parent from taking the touches of the view it is set on while a finger is
    /// down, so that view scrolls its own text. The touch itself is left to the view.
    /// </summary>
    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            var fingerDown = e.Action != MotionEventActions.Up && e.Action != MotionEventActions.Cancel;
            v.Parent?.RequestDisallowInterceptTouchEvent(fingerDown);
            return false;
        }
    }
}
