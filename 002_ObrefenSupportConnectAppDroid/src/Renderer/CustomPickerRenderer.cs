/*
 * AppCompat picker renderer for CustomPicker. When the element has a non-empty Image, it replaces
 * the native background with a gray outline and a scaled arrow bitmap on the right. On every
 * OnElementChanged call it also forces English: it sets the control's text locale, the Java
 * runtime's default format locale and the locale of the context's resources. The context is saved
 * in the constructor because that last step updates the context's resources.
 */
using System.ComponentModel;
using System.Globalization;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Obrefen.Support.ConnectApp.Renderer;
using AColor = Android.Graphics.Color;
using Android.Views;
using Android.Text;
using Java.Util;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class CustomPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        CustomPicker element;
        /// <summary>
        /// The context passed to the constructor; OnElementChanged uses it to update the resource
        /// configuration.
        /// </summary>
        Context _context;

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);


            element = (CustomPicker)Element;

            // The background is replaced only when a native control exists and Image is non-empty;
            // otherwise the default picker background stays.
            if (Control != null && Element != null && !string.IsNullOrEmpty(element.Image))
            {
                Control.Background = AddPickerStyles(element.Image);
            }
            // The two-letter language of "en-US" is "en", so the Java locale carries a language
            // and no country.
            var culture = new CultureInfo("en-US");
            var javaLanguage = new Java.Util.Locale(culture.TwoLetterISOLanguageName);
            Control.TextLocale = javaLanguage;


            var  config = new Android.Content.Res.Configuration();
            config.Locale = javaLanguage;
            // Setting the default for the Format category affects number and date formatting for
            // the whole process, not just this picker.
            Java.Util.Locale.SetDefault(Java.Util.Locale.Category.Format, javaLanguage);
            this.Resources.Configuration.SetLocale(javaLanguage);
            this.Resources.Configuration.Locale = javaLanguage;
            // Applies a configuration that carries only the locale to the saved context's
            // resources.
            _context.Resources.UpdateConfiguration(config, _context.Resources.DisplayMetrics);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        public CustomPickerRenderer(Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Layer 0 is a gray, stroke-only border padded 30 left, 10 top, 40 right and 10 bottom,
        /// drawn with no inset; layer 1 is the arrow on top. The border's padding keeps the text
        /// clear of the edges and of the arrow.
        /// </summary>
        public LayerDrawable AddPickerStyles(string imagePath)
        {
            ShapeDrawable border = new ShapeDrawable();
            border.Paint.Color = AColor.Gray;
            border.SetPadding(30, 10, 40, 10);
            border.Paint.SetStyle(Paint.Style.Stroke);
            Drawable[] layers = { border, GetDrawable() };
            LayerDrawable layerDrawable = new LayerDrawable(layers);
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);

            return layerDrawable;
        }

        private BitmapDrawable GetDrawable()
        {
            // The cast requires the resource to be a bitmap drawable; any other drawable type
            // makes it throw InvalidCastException.
            Drawable drawable = ContextCompat.GetDrawable(Context, Resource.Drawable.arrow_expand_desktop_image);

            Bitmap bitmap = ((BitmapDrawable)drawable).Bitmap;

            // Scales the bitmap to 50 by 30 pixels with filtering, and right gravity pins it to
            // the right edge instead of stretching it across the picker.
            BitmapDrawable result = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(bitmap, 50, 30, true));
            result.Gravity = GravityFlags.Right;

            return result;
        }
    }
}
