/*
 * Popup dialog that reports a screen view to analytics when it is created and closes itself when
 * its OK handler runs.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Interface;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSerialPopupPage : PopupPage
    {
        private IAnalyticsService analyticsService;

        public PrinterSerialPopupPage()
        {
            analyticsService = DependencyService.Get<IAnalyticsService>();
            InitializeComponent();
            // Reported once per construction, so each new instance of the dialog counts as one
            // screen view.
            analyticsService.PushFirebaseScreen("serial_number_dialog_screen");
        }

        void OkClicked(object o, EventArgs e)
        {
            //fire and forget
            PopupNavigation.Instance.PopAsync();
        }
    }
}
