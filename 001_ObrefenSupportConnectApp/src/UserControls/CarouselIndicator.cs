/*
 * Draws one image per item of ItemsSource in a centered horizontal row, with the image at index
 * Position marked as selected. Every bindable property sends its change to Rebuild. Rebuild throws
 * away all children and creates fresh images from the current values. So the order in which
 * properties are set does not matter, but each change to any of them redoes the whole row.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.UserControls
{
    /// <summary>
    /// A row of dots, one per item of ItemsSource; the dot at Position shows SelectedIndicator and
    /// the others UnselectedIndicator.
    /// </summary>
    public class CarouselIndicator : StackLayout
    {
        /// <summary>
        /// The 0 defaults for height and width are copied as they are into each image's
        /// HeightRequest and WidthRequest.
        /// </summary>
        public static readonly BindableProperty IndicatorHeightProperty =
            BindableProperty.Create(nameof(IndicatorHeight), typeof(double), typeof(CarouselIndicator), 0d, propertyChanged: Rebuild);

        public static readonly BindableProperty IndicatorWidthProperty =
            BindableProperty.Create(nameof(IndicatorWidth), typeof(double), typeof(CarouselIndicator), 0d, propertyChanged: Rebuild);

        public static readonly BindableProperty SelectedIndicatorProperty =
            BindableProperty.Create(nameof(SelectedIndicator), typeof(string), typeof(CarouselIndicator), string.Empty, propertyChanged: Rebuild);

        public static readonly BindableProperty UnselectedIndicatorProperty =
            BindableProperty.Create(nameof(UnselectedIndicator), typeof(string), typeof(CarouselIndicator), string.Empty, propertyChanged: Rebuild);

        /// <summary>
        /// Position is compared with each index starting from 0. For example, with 3 items and
        /// Position 1, the row is unselected, selected, unselected. A Position below 0 or at or
        /// past the count matches no index, so every dot shows UnselectedIndicator.
        /// </summary>
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicator), 0, propertyChanged: Rebuild);

        /// <summary>
        /// Rebuild runs only when a different ItemsSource is assigned. Items added to or removed
        /// from the same collection do not redraw the row.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicator), null, propertyChanged: Rebuild);

        public CarouselIndicator()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public string SelectedIndicator
        {
            get { return (string)GetValue(SelectedIndicatorProperty); }
            set { SetValue(SelectedIndicatorProperty, value); }
        }

        public string UnselectedIndicator
        {
            get { return (string)GetValue(UnselectedIndicatorProperty); }
            set { SetValue(UnselectedIndicatorProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            var indicator = (CarouselIndicator)bindable;
            // The sequence is enumerated once just to count it. A null ItemsSource counts as 0, so
            // Clear leaves the row empty.
            var count = indicator.ItemsSource?.Cast<object>().Count() ?? 0;
            indicator.Children.Clear();
            for (var i = 0; i < count; i++)
            {
                // The indicator string becomes the image's ImageSource through Xamarin.Forms'
                // implicit conversion from string.
                indicator.Children.Add(new Image
                {
                    Source = i == indicator.Position ? indicator.SelectedIndicator : indicator.UnselectedIndicator,
                    HeightRequest = indicator.IndicatorHeight,
                    WidthRequest = indicator.IndicatorWidth
                });
            }
        }
    }
}
