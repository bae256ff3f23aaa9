/*
 * Android renderer for CustomViewCell that fills the native row view with the cell's
 * SelectedItemBackgroundColor while it is selected, and puts the view's earlier background back
 * when it is deselected. GetCellCore records the native view and its background, and
 * OnCellPropertyChanged switches between the two on each IsSelected notification.
 */
using Android.Views;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Renderer;

[assembly: ExportRenderer(typeof(CustomViewCell), typeof(Obrefen.Support.ConnectApp.Droid.Renderer.CustomViewCellRenderer))]
namespace Obrefen.Support.ConnectApp.Droid.Renderer
{
    public class CustomViewCellRenderer : ViewCellRenderer
    {
        Android.Views.View _cellCore;
        Android.Graphics.Drawables.Drawable _unselectedBackground;
        /// <summary>
        /// Tracks the selection state locally; GetCellCore resets it to false for each view it
        /// builds, and each IsSelected notification flips it.
        /// </summary>
        bool _selected;

        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, global::Android.Content.Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);
            _selected = false;
            // Saved before any selection color is applied, so deselecting restores the view's own
            // background and not a flat color.
            _unselectedBackground = _cellCore.Background;
            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);
            if (e.PropertyName == "IsSelected")
            {
                // The flag is flipped rather than read from the cell, so its value depends on the
                // count of IsSelected notifications since GetCellCore ran.
                _selected = !_selected;
                if (_selected == true)
                {
                    var cell = sender as CustomViewCell;
                    _cellCore.SetBackgroundColor(cell.SelectedItemBackgroundColor.ToAndroid());
                }
                else
                {
                    _cellCore.SetBackground(_unselectedBackground);
                }
            }
        }
    }
}
