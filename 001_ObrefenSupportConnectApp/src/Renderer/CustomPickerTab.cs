/*
 * A Picker subclass carrying its own bindable Image string, empty by default.
 */
namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    public class CustomPickerTab : Picker
    {
        public static readonly BindableProperty ImageProperty =
           BindableProperty.Create(
               "Image",
               typeof(string),
               typeof(CustomPicker),
               string.Empty);

        /// <summary>
        /// Reads and writes the value held in ImageProperty, so bound views see each change.
        /// </summary>
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
