namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    /// <summary>
    /// Floating action button.
    /// </summary>
    public class FloatingActionButton : Button
    {
        /// <summary>
        /// Button color means - any valid string of color.
        /// </summary>
        public static BindableProperty ButtonColorProperty { get; set; } = BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(FloatingActionButton), Color.Accent);

        /// <summary>
        /// Gets or sets button color.
        /// </summary>
        public Color ButtonColor
        {
            // Defaults to Color.Accent, the platform accent color.
            get
            {
                return (Color)GetValue(ButtonColorProperty);
            }

            // ButtonColorProperty has a public setter, so replacing it would detach existing
            // bindings from this property.
            set
            {
                SetValue(ButtonColorProperty, value);
            }
        }
    }
}
