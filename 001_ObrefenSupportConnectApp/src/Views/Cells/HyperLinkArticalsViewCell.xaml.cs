using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    /// <summary>
    /// Hyper link articals view cell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HyperLinkArticalsViewCell : ViewCell
    {
        /// <summary>
        /// Gets the tap command.
        /// </summary>
        /// <value>The tap command.</value>
        public ICommand TapCommand => new Command<string>(OpenBrowser);

        /// <summary>
        /// Initializes a new instance of the <see cref="HyperLinkArticalsViewCell"/> class.
        /// </summary>
        public HyperLinkArticalsViewCell()
        {
            // Builds the XAML tree and wires each span's Tapped event to Handle_Tapped, so it must
            // run before the cell is shown.
            InitializeComponent();
        }

        /// <summary>
        /// Opens the browser.
        /// </summary>
        /// <param name="url">URL.</param>
        void OpenBrowser(string url)
        {
            // Needs an absolute URL; a null or relative string throws.
            Device.OpenUri(new Uri(url));
        }

        /// <summary>
        /// Handles Tapped event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        void Handle_Tapped(object sender, System.EventArgs e)
        {
            TappedEventArgs eventArgs = e as TappedEventArgs;
            // Spans tapped without a CommandParameter open nothing.
            if (eventArgs.Parameter != null)
            {
                // Parameter carries the tapped span's CommandParameter URL from the XAML; the Uri
                // constructor throws on a relative or malformed string.
                Device.OpenUri(new Uri((string)eventArgs.Parameter));
            }
        }
    }
}
