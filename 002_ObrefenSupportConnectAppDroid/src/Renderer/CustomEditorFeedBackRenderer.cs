/*
 * Android renderer for CustomEditor that removes the native edit text's background, margins and
 * padding and makes its text scroll vertically inside the field, with a DroidTouchListener
 * attached. All of this setup happens in OnElementChanged, and only when there is no previous
 * element.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp;
using Obrefen.Support.ConnectApp.Droid.Listener;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Obrefen.Support.ConnectApp.Renderer;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorFeedBackRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    [Obsolete]
    public class CustomEditorFeedBackRenderer : EditorRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // Setup runs only when no earlier element was attached, so the native control is
            // configured once rather than on each element swap.
            if (e.OldElement == null)
            {
                Control.Background = null;
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                // Copies the control's current layout parameters into MarginLayoutParams so the
                // margins can be zeroed; the same object is then given to both the renderer view
                // and the control.
                var layoutParams = new Android.Views.ViewGroup.MarginLayoutParams(this.Control.LayoutParameters);
                layoutParams.SetMargins(0, 0, 0, 0);
                this.LayoutParameters = layoutParams;
                this.Control.LayoutParameters = layoutParams;
                this.Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
                var editText = base.Control;
                editText.OverScrollMode = OverScrollMode.Always;
                editText.ScrollBarStyle = ScrollbarStyles.InsideInset;
                editText.SetOnTouchListener(new DroidTouchListener());
                editText.VerticalScrollBarEnabled = true;
                // ScrollingMovementMethod lets the text scroll inside the fixed-height field
                // instead of the field growing.
                this.Control.MovementMethod = new ScrollingMovementMethod();
                this.Control.ScrollBarStyle = ScrollbarStyles.InsideInset;
                // An empty attribute array is passed here only to get a TypedArray for
                // InitializeScrollbars, and it is recycled right after use, as a TypedArray must
                // be.
                var attributes = this.Control.Context.Theme.ObtainStyledAttributes(new int[] { });
                this.InitializeScrollbars(attributes);
                attributes.Recycle();

            }
        }
    }
}
