/*
 * Backs a confirmation message view; its only command, OnYesClick, is built anew on each read and
 * runs a handler that takes no action.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class ConfirmationMsgViewModel : BaseViewModel
    {
        #region Constructor

        public ConfirmationMsgViewModel()
        {
        }

        #endregion

        #region ICommand
        public ICommand OnYesClick => new Command(obj => { });
        #endregion
    }
}
