/*
 * Builds one slide in code: an image filling the spare height, above two centered labels, stacked
 * with padding and spacing. The image binds to the inherited binding context. Both labels bind to
 * this view's own Title and Description, so the parent supplies those two through properties
 * rather than through the item.
 */
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.UserControls
{
    /// <summary>
    /// One How to Use slide: the item's image, then its title and description.
    /// </summary>
    public class HowToUseTemplate : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(HowToUseTemplate), string.Empty);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(HowToUseTemplate), string.Empty);

        public HowToUseTemplate()
        {
            // FillAndExpand gives the image the height the labels leave, and AspectFit scales it
            // within that space without cropping.
            var image = new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };
            // The slide's item is the inherited binding context, so its image name binds directly.
            image.SetBinding(Image.SourceProperty, nameof(Models.HowToUse.ImageName));

            var title = new Label
            {
                FontSize = 22,
                TextColor = Color.FromHex("#29880F"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Using source: this makes the label read this view's property instead of the binding
            // context, so the text does not change when the context switches to another slide
            // item.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var description = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#646569"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            description.SetBinding(Label.TextProperty, new Binding(nameof(Description), source: this));

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15,
                Children = { image, title, description }
            };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
    }
}
