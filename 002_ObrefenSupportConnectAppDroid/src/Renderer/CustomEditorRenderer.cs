/*
 * Android renderer for ExtendedEditorControl that caps the native editor at five lines, shows the
 * control's placeholder as the hint in its color, and switches between a rounded black border and
 * the native background as HasRoundedCorner changes. OnElementChanged records the native
 * background once, on its first call that has a Control, so that OnElementPropertyChanged can
 * restore it later when rounded corners are turned off.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Controls;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Obrefen.Support.ConnectApp.Renderer;

[assembly: ExportRenderer(typeof(ExtendedEditorControl), typeof(CustomEditorRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class CustomEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// The native background as it was before any border was applied; it is put back when
        /// HasRoundedCorner turns false.
        /// </summary>
        Drawable originalBackground;
        bool initial = true;

        public CustomEditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
            {
                // Only the first pass records it, because a later pass could capture the rounded
                // border set by ApplyBorder instead of the native look.
                if (initial)
                {
                    originalBackground = Control.Background;
                    initial = false;
                }
                
                Control.SetMaxLines(5);
            }

            if (e.NewElement != null)
            {
                // The cast throws InvalidCastException if the element is not an
                // ExtendedEditorControl.
                var customControl = (ExtendedEditorControl)Element;

                if (customControl.HasRoundedCorner)
                {
                    ApplyBorder();
                }

                // A null or empty placeholder leaves the native hint and hint color as they are.
                if (!string.IsNullOrEmpty(customControl.Placeholder))
                {
                    Control.Hint = customControl.Placeholder;
                    Control.SetHintTextColor(customControl.PlaceholderColor.ToAndroid());
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var customControl = (ExtendedEditorControl)Element;

            if (ExtendedEditorControl.PlaceholderProperty.PropertyName == e.PropertyName)
            {
                Control.Hint = customControl.Placeholder;
            }
            else if (ExtendedEditorControl.PlaceholderColorProperty.PropertyName == e.PropertyName)
            {
                Control.SetHintTextColor(customControl.PlaceholderColor.ToAndroid());
            }

            // This check runs for every property change, independent of the placeholder branches
            // above.
            if (ExtendedEditorControl.HasRoundedCornerProperty.PropertyName == e.PropertyName)
            {
                if (customControl.HasRoundedCorner)
                {
                    ApplyBorder();
                }
                else
                {
                    this.Control.Background = originalBackground;
                }
            }
        }

        /// <summary>
        /// Replaces the background with a GradientDrawable that has a 10-pixel corner radius and a
        /// 2-pixel black stroke.
        /// </summary>
        private void ApplyBorder()
        {
            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.SetCornerRadius(10);
            gradientDrawable.SetStroke(2, Color.Black.ToAndroid());
            this.Control.Background = gradientDrawable;
        }

    }

}
