namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    /// <summary>
    /// Custom image button
    /// </summary>
    public class CustomImageButton : ImageButton
    {
        /// <summary>
        /// Owner type is ImageButton, not CustomImageButton, so the property is registered against
        /// the base class.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                "Text",
                typeof(string),
                typeof(ImageButton),
                string.Empty);

        /// <summary>
        /// Text is only a bindable value here; an ImageButton does not draw it by itself.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    /// <summary>
    /// Carries colors for a platform renderer to apply to the selected cell.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        /// <summary>
        /// Selected item background color with RGBA Color hex code
        /// </summary>
        public static readonly BindableProperty SelectedItemBackgroundColorProperty =
               BindableProperty.Create("SelectedItemBackgroundColor", typeof(Color), typeof(CustomViewCell), Color.Default);

        /// <summary>
        /// Selected item back ground color.
        /// </summary>
        public Color SelectedItemBackgroundColor
        {
            // Color.Default lets the platform keep its own selection background.
            get { return (Color)GetValue(SelectedItemBackgroundColorProperty); }
            set { SetValue(SelectedItemBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Selected item text color
        /// </summary>
        public static readonly BindableProperty SelectedItemTextColorProperty =
               BindableProperty.Create("SelectedItemTextColor", typeof(Color), typeof(CustomViewCell), Color.Green);

        /// <summary>
        /// Selected item text color.
        /// </summary>
        public Color SelectedItemTextColor
        {
            // Defaults to Color.Green when no color is set.
            get { return (Color)GetValue(SelectedItemTextColorProperty); }
            set { SetValue(SelectedItemTextColorProperty, value); }
        }
    }
}
