/*
 * Popup dialog with no state of its own; its only behaviour is closing itself when the OK handler
 * runs.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutingCodeInfoPopup : PopupPage
    {
        public RoutingCodeInfoPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pops whichever popup is topmost.
        /// </summary>
        void OkClicked(object o, EventArgs e)
        {
            //fire and forget
            PopupNavigation.Instance.PopAsync();
        }
    }
}
