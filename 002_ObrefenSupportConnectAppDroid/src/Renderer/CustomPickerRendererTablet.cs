/*
 * Tablet variant of the picker renderer, for CustomPickerTab, with the same flow. It can add an
 * outlined background with an arrow when Image is non-empty, and it then forces English on the
 * control, on the process's default format locale and on the context's resources. It differs from
 * the phone renderer only in the border padding, 20 on both sides, and in the arrow size of 25 by
 * 15 pixels, half that of the phone version.
 */
using System.Globalization;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Obrefen.Support.ConnectApp.Droid;
using Obrefen.Support.ConnectApp.Droid.Renderer;
using Obrefen.Support.ConnectApp.Renderer;
using AColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(CustomPickerTab), typeof(CustomPickerRendererTablet))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class CustomPickerRendererTablet : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        CustomPickerTab element;
        /// <summary>
        /// Saved by the constructor so that OnElementChanged can update this context's resource
        /// configuration.
        /// </summary>
        Android.Content.Context _context;
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);


            element = (CustomPickerTab)Element;

            // The outlined background is used only when a native control exists and Image is
            // non-empty.
            if (Control != null && Element != null && !string.IsNullOrEmpty(element.Image))
            {
                Control.Background = AddPickerStyles(element.Image);
            }

            var culture = new CultureInfo("en-US");
            // "en-US" yields the language "en", giving a Java locale with no country.
            var javaLanguage = new Java.Util.Locale(culture.TwoLetterISOLanguageName);
            Control.TextLocale = javaLanguage;


            var config = new Android.Content.Res.Configuration();
            config.Locale = javaLanguage;
            // This default applies to the whole process, so formatting outside this picker changes
            // as well.
            Java.Util.Locale.SetDefault(Java.Util.Locale.Category.Format, javaLanguage);
            this.Resources.Configuration.SetLocale(javaLanguage);
            this.Resources.Configuration.Locale = javaLanguage;
            _context.Resources.UpdateConfiguration(config, _context.Resources.DisplayMetrics);
        }

        public CustomPickerRendererTablet(Android.Content.Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Layer 0 is a gray stroke-only border padded 20 left, 10 top, 20 right and 10 bottom;
        /// layer 1 is the arrow drawn over it.
        /// </summary>
        public LayerDrawable AddPickerStyles(string imagePath)
        {
            ShapeDrawable border = new ShapeDrawable();
            border.Paint.Color = AColor.Gray;
            border.SetPadding(20, 10, 20, 10);
            border.Paint.SetStyle(Paint.Style.Stroke);
            Drawable[] layers = { border, GetDrawable() };
            LayerDrawable layerDrawable = new LayerDrawable(layers);
            layerDrawable.SetLayerInset(0,0, 0, 0, 0);

            return layerDrawable;
        }

        private BitmapDrawable GetDrawable()
        {
            // The cast throws InvalidCastException if the resource is not a bitmap drawable.
            Drawable drawable = ContextCompat.GetDrawable(Context, Resource.Drawable.arrow_expand_desktop_image);

            Bitmap bitmap = ((BitmapDrawable)drawable).Bitmap;

            // Scales the arrow to 25 by 15 pixels, and right gravity keeps it at the right edge.
            BitmapDrawable result = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(bitmap, 25, 15, true));
            result.Gravity = GravityFlags.Right;
            return result;
        }
    }
}
