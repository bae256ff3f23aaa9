/*
 * Draws the shared FloatingActionButton element as an Android support-library FAB. Its ButtonColor
 * becomes the background tint, a FileImageSource image becomes the drawable, and a native click is
 * passed back to the element as Clicked through IButtonController. Later changes to the color or
 * image properties are applied again to the same native control.
 */
using System;
using System.ComponentModel;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Obrefen.Support.ConnectApp.Renderer;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;

[assembly: ExportRenderer(typeof(FloatingActionButton), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.FloatingActionButtonRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    [Obsolete]
    public class FloatingActionButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<FloatingActionButton, Android.Support.Design.Widget.FloatingActionButton>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<FloatingActionButton> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so no native control is
            // built.
            if (e.NewElement == null) { return; }

            var nativeFAB = new Android.Support.Design.Widget.FloatingActionButton(this.Context);

            nativeFAB.BackgroundTintList = ColorStateList.ValueOf(ColorExtensions.ToAndroid(this.Element.ButtonColor));

            // Only file-based image sources are loaded by file name from the app resources. Other
            // source kinds leave the button without an image.
            var buttonImageSource = this.Element.Image as FileImageSource;
            if (buttonImageSource != null)
            {
                nativeFAB.SetImageDrawable(ResourceManager.GetDrawable(this.Context.Resources, buttonImageSource.File));
            }

            nativeFAB.Click += Fab_Click;

            this.SetNativeControl(nativeFAB);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Keeps the FAB drawn above sibling views after every layout pass.
            Control.BringToFront();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Control is the native FAB that OnElementChanged passed to SetNativeControl.
            Android.Support.Design.Widget.FloatingActionButton nativeFAB = Control;

            if (e.PropertyName == FloatingActionButton.ButtonColorProperty.PropertyName)
            {
                nativeFAB.BackgroundTintList = ColorStateList.ValueOf(ColorExtensions.ToAndroid(this.Element.ButtonColor));
            }

            if (e.PropertyName == FloatingActionButton.ImageProperty.PropertyName)
            {
                var buttonImageSource = this.Element.Image as FileImageSource;
                if (buttonImageSource != null)
                {
                    nativeFAB.SetImageDrawable(ResourceManager.GetDrawable(this.Context.Resources, buttonImageSource.File));
                }
            }

            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Raises the Forms element's Clicked event, so shared code sees native taps.
        /// </summary>
        void Fab_Click(object sender, EventArgs e)
        {
            ((IButtonController)this.Element).SendClicked();
        }
    }
}
