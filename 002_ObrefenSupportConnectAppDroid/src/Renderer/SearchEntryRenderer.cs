/*
 * Android renderer for SearchEntry that swaps the native edit field's default background for a
 * transparent drawable and asks for a plain text keyboard.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Renderer;
using A = Android;

[assembly: ExportRenderer(typeof(SearchEntry), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.SearchEntryRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class SearchEntryRenderer : EntryRenderer
    {
        public SearchEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
                        
            // Control is the native edit view; when it is null, neither the background nor the
            // input type is changed.
            if (Control != null)
            {
                var gd = new GradientDrawable();
                // A GradientDrawable filled with Transparent replaces the platform's default edit
                // background, so nothing is drawn behind the text.
                gd.SetColor((int)A.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);
                // A text keyboard without suggestions.
                Control.SetRawInputType(A.Text.InputTypes.ClassText | A.Text.InputTypes.TextFlagNoSuggestions);
            }
        }
    }
}
