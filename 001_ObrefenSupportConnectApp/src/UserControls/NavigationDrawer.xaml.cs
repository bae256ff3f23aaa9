namespace Obrefen.Support.ConnectApp.UserControls
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Navigation drawer.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationDrawer : ContentView
    {
        /// <summary>
        /// The is menu visible property.
        /// </summary>
        public static readonly BindableProperty IsMenuVisibleProperty =
            BindableProperty.Create(nameof(IsMenuVisible), typeof(bool), typeof(NavigationDrawer));

        /// <summary>
        /// The width of the navigation drawer property.
        /// </summary>
        public static readonly BindableProperty NavigationDrawerWidthProperty =
            BindableProperty.Create(nameof(NavigationDrawerWidth), typeof(double), typeof(NavigationDrawer));

        /// <summary>
        /// The navigation drawer background color property.
        /// </summary>
        public static readonly BindableProperty NavigationDrawerBackgroundColorProperty =
            BindableProperty.Create(nameof(NavigationDrawerBackgroundColor), typeof(Color), typeof(NavigationDrawer));

        /// <summary>
        /// The selected menu item property.
        /// </summary>
        public static readonly BindableProperty SelectedMenuItemProperty =
            BindableProperty.Create(nameof(SelectedMenuItem), typeof(Models.HomeMenuItem), typeof(NavigationDrawer));

        /// <summary>
        /// The font family property.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(NavigationDrawer));

        /// <summary>
        /// The action property.
        /// </summary>
        public static readonly BindableProperty ActionProperty =
            BindableProperty.Create(nameof(Action), typeof(Action<string>), typeof(NavigationDrawer));

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Obrefen.Support.ConnectApp.UserControls.NavigationDrawer"/> 
        /// gets or sets whether NavigationMenu is visible.
        /// </summary>
        /// <value><c>true</c> if is menu visible; otherwise, <c>false</c>.</value>
        public bool IsMenuVisible
        {
            get
            {
                return (bool)GetValue(NavigationDrawer.IsVisibleProperty);
            }
            set
            {
                SetValue(NavigationDrawer.IsMenuVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the navigation drawer.
        /// </summary>
        /// <value>The width of the navigation drawer.</value>
        public double NavigationDrawerWidth
        {
            get
            {
                return (double)GetValue(NavigationDrawer.NavigationDrawerWidthProperty);
            }
            set
            {
                SetValue(NavigationDrawer.NavigationDrawerWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the navigation drawer background color.
        /// </summary>
        /// <value>The navigation drawer background color.</value>
        public Color NavigationDrawerBackgroundColor
        {
            get
            {
                return
                    (Color)GetValue(NavigationDrawer.NavigationDrawerBackgroundColorProperty);
            }
            set
            {
                SetValue(NavigationDrawer.NavigationDrawerBackgroundColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Menu Item.
        /// </summary>
        /// <value>The selected menu item.</value>
        public Models.HomeMenuItem SelectedMenuItem
        {
            get
            {
                // This holds whatever was last set on this control. Tapping an entry clears the
                // list's selection, not this value.
                return (Models.HomeMenuItem)GetValue(NavigationDrawer.SelectedMenuItemProperty);
            }
            set
            {
                SetValue(NavigationDrawer.SelectedMenuItemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        /// <value>The font family.</value>
        public string FontFamily
        {
            get
            {
                return (string)GetValue(NavigationDrawer.FontFamilyProperty);
            }
            set
            {
                SetValue(NavigationDrawer.FontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public Action<string> Action
        {
            get
            {
                // This is null when no callback has been set, so callers must check it before
                // invoking.
                return (Action<string>)GetValue(NavigationDrawer.ActionProperty);
            }
            set
            {
                SetValue(NavigationDrawer.ActionProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Obrefen.Support.ConnectApp.UserControls.NavigationDrawer"/> class.
        /// </summary>
        public NavigationDrawer()
        {
            // This builds the XAML tree. Named elements such as ListViewMenu stay null until it
            // has run.
            this.InitializeComponent();

            // This must come after InitializeComponent, because ListViewMenu is only assigned
            // while the XAML loads. Subscribing earlier would throw a NullReferenceException.
            this.ListViewMenu.ItemTapped += this.ListViewMenu_ItemTapped;
        }

        /// <summary>
        /// Handles the item tapped event by clearing the list selection.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ListViewMenu_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // A tap with no item has no selection to clear, so the handler leaves the list alone.
            if (e.Item == null)
            {
                return;
            }

            // The sender is typed as object. A sender that is not a ListView is skipped rather
            // than causing a cast exception.
            var listview = sender as ListView;

            if (listview != null)
            {
                // Clearing the selection removes the highlight, so the same entry can be tapped
                // again. The XAML's TwoWay binding also pushes this null to SelectedMenuItem on
                // the binding context.
                listview.SelectedItem = null;
            }
        }
    }
}
