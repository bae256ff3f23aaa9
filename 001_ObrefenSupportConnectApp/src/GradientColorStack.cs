/*
 * Paints the stack's background with a two-stop vertical gradient. The gradient is rebuilt from
 * both color properties whenever either one changes.
 */
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp
{
    /// <summary>
    /// A StackLayout whose background runs from StartColor at the top to EndColor at the bottom.
    /// </summary>
    public class GradientColorStack : StackLayout
    {
        /// <summary>
        /// Both color properties share one change callback, so setting either one repaints using
        /// the current value of the other. Until one of them changes from Color.Default, the
        /// callback does not run and Background is left as it is.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientColorStack), Color.Default, propertyChanged: OnColorChanged);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientColorStack), Color.Default, propertyChanged: OnColorChanged);

        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stack = (GradientColorStack)bindable;
            // Points are relative to the layout's bounds: (0,0) to (0,1) runs from the top edge at
            // stop 0 to the bottom edge at stop 1.
            stack.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(stack.StartColor, 0),
                new GradientStop(stack.EndColor, 1)
            }, new Point(0, 0), new Point(0, 1));
        }
    }
}
