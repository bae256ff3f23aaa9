/*
 * Copies the routing code stored under "override_text" in the app's persisted Properties into both
 * routing-code fields on this tablet page.
 */
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.Views
{
    public partial class PreferencesPageTablet : ContentPage
    {

        private void ShowStoredRoutingCode()
        {
            // The Properties indexer throws KeyNotFoundException if "override_text" has never been
            // stored.
            RoutingCode.Text = Xamarin.Forms.Application.Current.Properties["override_text"].ToString();
            RoutingCode1.Text = Xamarin.Forms.Application.Current.Properties["override_text"].ToString();
        }
    }
}
