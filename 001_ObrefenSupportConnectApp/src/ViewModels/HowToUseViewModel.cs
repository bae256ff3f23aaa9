/*
 * Supplies the five pages of a how-to-use walkthrough, each with a localized title and description
 * from AppResources and an image file name. The list is built once in the constructor. Position
 * holds the current page and notifies bindings whenever it is set.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;


namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class HowToUseViewModel : BaseViewModel
    {
        #region Variables
        private readonly INavigation navigation;
        private int _position;
        #endregion

        #region Properties
        public ObservableCollection<HowToUse> HowToUseItems { get; set; }
        /// <summary>
        /// The setter has no range check, so any int is stored, and it raises PropertyChanged even
        /// when the value is unchanged.
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }
        #endregion

        #region Constructor
        public HowToUseViewModel(INavigation _navigation)
        {
            navigation = _navigation;
            HowToUseItems = SetUpHowToUseSource();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The collection order is the walkthrough order. Each call returns a new collection rather
        /// than reusing HowToUseItems.
        /// </summary>
        public ObservableCollection<HowToUse> SetUpHowToUseSource()
        {
            var howToUseItems = new ObservableCollection<HowToUse>
            {
                new HowToUse { Title = AppResources.GetAnswersFastTitle, ImageName ="PG1_Welcome_pg1.png",  Description= AppResources.GetAnswersFastMessage },
                new HowToUse { Title = AppResources.SelfHelpSolutionsTitle, ImageName ="PG2_Access_SelfHelp.png",  Description= AppResources.SelfHelpSolutionsMessage },
                new HowToUse { Title = AppResources.VisuallyDiagnoseTitle, ImageName ="PG3_Access_SelfHelp.png",  Description= AppResources.VisuallyDiagnoseMessage },
                new HowToUse { Title = AppResources.HelpUsHelpYouTitle, ImageName ="PG4_GetConnected.png", Description= AppResources.HelpUsHelpYouMessage},
                  new HowToUse { Title = AppResources.AccessLiveSupportTitle, ImageName ="PG5_LiveSupport.png", Description= AppResources.AccessLiveSupportMessage}
            };
            return howToUseItems;
        }
        #endregion
    }
}
