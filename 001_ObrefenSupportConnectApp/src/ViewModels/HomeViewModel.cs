/*
 * Drives the home screen: the signed-in user's name and initials, a slide-out menu, suggested
 * queries loaded as decision trees, and a text box whose input opens a chat. Sending text or
 * picking a suggestion stores it in App.FirstMessage, sets Constants.InChatScreen and pushes a
 * ChatPage, but only when a connection exists; otherwise an InternetConnectivityPage is pushed.
 * Menu taps flow through SelectedMenuItem into NavigateFromMenu, which pushes pages or logs in or
 * off. Connectivity changes update the IsInternetConnected flag on the resolved ChatPageViewModel
 * and push or pop the connectivity page. OnAppearing and OnDisappearing track visibility so that
 * load errors surface only while the page is shown.
 */
using Autofac;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.Views;


namespace Obrefen.Support.ConnectApp.ViewModels
{
    public partial class HomeViewModel : BaseViewModel
    {
        #region Constants 
        private readonly IDependencyService _dependencyService;
        #endregion
        #region variables
        private INavigation _navigation;
        IHomeManager homeManager;
        IAuthenticationService authenticate;
        private IAnalyticsService analyticsService = null;
        private ObservableCollection<HomeMenuItem> menuItems;
        private string profileUserName;
        private bool isMenuVisible;
        private double navigationDrawerWidth;
        private Color navigationDrawerBackgroundColor;
        string userInput;

        ObservableCollection<DecisionTreeDetails> decisionTreeList;
        #endregion

        #region Constructors

        /// <summary>
        /// Only this constructor subscribes to Connectivity.ConnectivityChanged. Code that calls
        /// the two-argument constructor directly gets no connectivity handling.
        /// </summary>
        public HomeViewModel(INavigation navigation) :
            this(navigation, new DependencyServiceWrapper())
        {
            Connectivity.ConnectivityChanged += CheckConnectivity;
        }
        /// <summary>
        /// Both fields are initialized before any constructor body runs. userInfo is then replaced
        /// by LoadUserData in the constructor.
        /// </summary>
        string initial = "";
        User userInfo = new User();
        /// <summary>
        /// Order matters here: authenticate must be resolved before LoadUserData, which calls
        /// authenticate.GetLoggedInUser. Setting Constants.FeedbackChannel to "VA" marks later
        /// feedback as coming from the virtual agent.
        /// </summary>
        public HomeViewModel(INavigation navigation, IDependencyService dependencyService)
        {
            _navigation = navigation;
            // Save injected service(s)
            _dependencyService = dependencyService;
            analyticsService = _dependencyService.Get<IAnalyticsService>();
            homeManager = new HomeManager(_dependencyService);
            IsMenuVisible = false;
            authenticate = _dependencyService.Resolve<IAuthenticationService>();
            analyticsService.PushFirebaseScreen("virtual_agent_screen");
            Constants.FeedbackChannel = "VA";
            ProfileUserName = "";

            LoadUserData();
            

            DecisionClickCommand = new Command(async (obj) => await SelectedItem(obj));
        }
        #endregion

        #region Properties

        public ICommand DecisionClickCommand { get; private set; }
        /// <summary>
        /// Set by OnAppearing and OnDisappearing; AddDecisionTrees shows its generic error only
        /// while this is true.
        /// </summary>
        bool InHomePage { get; set; }
        public ObservableCollection<HomeMenuItem> MenuItems { get { return menuItems; } set { SetProperty(ref menuItems, value); } }
        public string ProfileUserName { get { return profileUserName; } set { SetProperty(ref profileUserName, value); } }
        public string Initial { get { return initial; } set { SetProperty(ref initial, value); } }
        public bool IsMenuVisible { get { return isMenuVisible; } set { SetProperty(ref isMenuVisible, value); } }
        public Color NavigationDrawerBackgroundColor
        {
            get { return navigationDrawerBackgroundColor; }
            set { SetProperty(ref navigationDrawerBackgroundColor, value); }
        }
        public double NavigationDrawerWidth { get { return navigationDrawerWidth; } set { SetProperty(ref navigationDrawerWidth, value); } }

        /// <summary>
        /// The setter always raises PropertyChanged, even when the same value is assigned again.
        /// </summary>
        public string UserInputs
        {
            get { return userInput; }
            set
            {
                userInput = value;
                OnPropertyChanged("UserInputs");
            }
        }

        public ObservableCollection<DecisionTreeDetails> DecisionTreeList
        {
            get { return decisionTreeList; }
            set { SetProperty(ref decisionTreeList, value); }
        }
        #endregion

        #region Public Methods

        public void OnAppearing()
        {
            InHomePage = true;
            // Re-raising ProfileUserName makes the binding read the current name each time the
            // page appears.
            OnPropertyChanged("ProfileUserName");
        }
        public void OnDisappearing()
        {
            InHomePage = false;
        }

        public void CheckConnectivity(object sender, ConnectivityChangedEventArgs e)
        {
            // Only NetworkAccess.Internet counts as online. ConstrainedInternet, Local, None and
            // Unknown all take the offline branch.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                App.Container.Resolve<ChatPageViewModel>().IsInternetConnected = true;
                if (App.Container.Resolve<ChatPageViewModel>().IsInInternetConnectivityPage)
                {
                    // PopAsync is not awaited and removes whatever page is on top, which is
                    // expected to be the connectivity page.
                    _navigation.PopAsync();
                }
                
            }
            else
            {
                App.Container.Resolve<ChatPageViewModel>().IsInternetConnected = false;
                // One connectivity page is enough while offline, so a reconnect that pops it
                // brings the user back.
                if (!App.Container.Resolve<ChatPageViewModel>().IsInInternetConnectivityPage)
                {
                    _navigation.PushAsync(new InternetConnectivityPage());
                }
            }
        }
        /// <summary>
        /// Example: with a 1024-wide screen the drawer is 1024 / 1.75 ≈ 585. On an iOS tablet it is
        /// 1024 / 3.25 ≈ 315 in landscape and 1024 / 2.25 ≈ 455 in portrait.
        /// </summary>
        public void SetNavigationDrawerWidth(double screenWidth, bool isLandscape = false)
        {
            double navigationDrawerRatio = 1.75;

            // The Navigation Drawer in iOS tablet is different than all other platforms
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                navigationDrawerRatio = isLandscape ? 3.25 : 2.25;
            }

            NavigationDrawerWidth = screenWidth / navigationDrawerRatio;
        }
        /// <summary>
        /// Assigning null skips navigation in the setter. The explicit notification is needed
        /// because the setter raises none, so the list's selection clears.
        /// </summary>
        public void ResetSelectedItem()
        {
            SelectedMenuItem = null;
            OnPropertyChanged("SelectedMenuItem");
        }
        /// <summary>
        /// The menu is rebuilt each time it opens, so the last item's title follows the current
        /// userInfo. It reads logout when GivenName is set and login otherwise, and
        /// NavigateFromMenu compares this title to choose the action. The font lookups throw if the
        /// resource keys are missing or hold another type; TapMenuCommand catches and reports that.
        /// </summary>
        public void SetUpMenuItems()
        {
            var boldFont = (OnPlatform<string>)Application.Current.Resources["BoldFont"];
            var NormalFont = (OnPlatform<string>)Application.Current.Resources["NormalFont"];
            MenuItems = new ObservableCollection<HomeMenuItem>
            {
                new HomeMenuItem { Id = MenuItemType.Home, Title = Resources.AppResources.HomeMenu,  Imageicon="HomeSelectedIcon.png", TextForegroundColor = "#29880F", FontFamily= boldFont},
                new HomeMenuItem { Id = MenuItemType.Preferences, Title = Resources.AppResources.PreferencesMenu, Imageicon="PreferencesIcon.png", FontFamily =NormalFont, TextForegroundColor = "#646569"  },
                new HomeMenuItem { Id = MenuItemType.  HowToUse ,Title =Resources.AppResources.HowtoUseMenu,Imageicon="HowToUseIcon.png", FontFamily= NormalFont,  TextForegroundColor= "#646569"  },
                new HomeMenuItem { Id = MenuItemType.About ,Title =Resources.AppResources.AboutMenu,Imageicon="AboutIcon.png",  FontFamily= NormalFont, TextForegroundColor= "#646569" },
                new HomeMenuItem { Id = MenuItemType.  LogOut,Title = userInfo !=null && !string.IsNullOrEmpty(userInfo.GivenName) ? Resources.AppResources.LogoutMenu :Resources.AppResources.LoginMenu ,Imageicon="LogoutIcon.png", FontFamily= NormalFont, TextForegroundColor= "#646569" }
            };
        }
        #endregion

        #region ICommand

        public ICommand TapMenuCommand => new Command(async (obj) =>
        {
            try
            {
                // Black at 40% opacity dims the page behind the open drawer.
                NavigationDrawerBackgroundColor = new Color(0, 0, 0, 0.4);
                SetUpMenuItems();
                IsMenuVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        });

        public ICommand TapOutsideMenuCommand => new Command(async (obj) =>
        {
            try
            {
                if (IsMenuVisible)
                    IsMenuVisible = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        });

        /// <summary>
        /// SentInProgress ignores repeated taps while a send is being awaited. It is reset after
        /// the try/catch, so an exception does not block later sends.
        /// </summary>
        bool SentInProgress { get; set; } = false;
        public ICommand TapSendCommand => new Command(async (obj) =>
        {
            if (!SentInProgress)
            {
                SentInProgress = true;
                try
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {

                        // Whitespace-only input such as "   " trims to "" and gets the same
                        // empty-box alert as no input at all.
                        if (!string.IsNullOrEmpty(UserInputs))
                        {
                            UserInputs = UserInputs.Trim();
                            if (string.IsNullOrEmpty(UserInputs))
                            {
                                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.AppResources.HomeScreenEmptyTextBoxMessage, Resources.AppResources.AlertTitle);
                            }
                            else
                            {
                                analyticsService.PushFirebaseEvent("new_query");
                                // Two events are sent: one with no parameters, and one carrying
                                // the trimmed query text.
                                analyticsService.PushFirebaseEvent("new_query", "query", UserInputs.Trim());
                                App.FirstMessage = UserInputs;
                                Constants.InChatScreen = true;
                                await _navigation.PushAsync(new ChatPage());
                                // The box is cleared only after the chat page push completes.
                                UserInputs = "";
                            }
                        }
                        else
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.AppResources.HomeScreenEmptyTextBoxMessage, Resources.AppResources.AlertTitle);
                        }
                    }
                    else
                    {

                        await _navigation.PushAsync(new InternetConnectivityPage());
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                SentInProgress = false;
            }
        });
        #endregion

        #region Private Methodss
        void NavigateToLogin()
        {
            Application.Current.MainPage = new LogInPage();
        }
        /// <summary>
        /// The selected item's ToString becomes the chat's first message. A null item while online
        /// is ignored without any message.
        /// </summary>
        async Task SelectedItem(object item)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    if (item != null)
                    {

                        App.FirstMessage = item.ToString();
                        analyticsService.PushFirebaseEvent("displayed_query_selected");
                        analyticsService.PushFirebaseEvent("displayed_query_selected", "query", item.ToString().Trim());
                        Constants.InChatScreen = true;
                        await _navigation.PushAsync(new ChatPage());
                    }
                }
                else
                {
                    await _navigation.PushAsync(new InternetConnectivityPage());
                }
            }
            catch (Exception e) { Crashes.TrackError(e); }
        }
        #endregion

        /// <summary>
        /// id is a MenuItemType value cast to int; an id with no matching case only hides the menu.
        /// The local authenticate shadows the field and is resolved from Xamarin.Forms
        /// DependencyService.
        /// </summary>
        public async Task NavigateFromMenu(int id, string title = "")
        {
            IsMenuVisible = false;

            var authenticate = Xamarin.Forms.DependencyService.Resolve<IAuthenticationService>();

            switch (id)
            {
                case (int)MenuItemType.Chat:
                    await _navigation.PushAsync(new ChatPage());
                    break;
                case (int)MenuItemType.Home:
                    IsMenuVisible = false;
                    break;
                case (int)MenuItemType.About:
                    analyticsService.PushFirebaseEvent("about");
                    await _navigation.PushAsync(new AboutPage());
                    break;
                case (int)MenuItemType.HowToUse:
                    analyticsService.PushFirebaseEvent("how_to_use");
                    await _navigation.PushAsync(new HowToUsePage());
                    break;
                case (int)MenuItemType.Preferences:
                    analyticsService.PushFirebaseEvent("preferences");
                    await NavigateToPreferencePage();
                    break;
                case (int)MenuItemType.LogOut:
                    analyticsService.PushFirebaseEvent("logout");
                    // SetUpMenuItems titles this item LoginMenu when no given name is known. That
                    // title starts a login for App.Country, with NavigateToMainPage as the
                    // callback; any other title logs off.
                    if (title.Equals(AppResources.LoginMenu))
                    {
                        await authenticate.LogIn(App.Country, NavigateToMainPage);
                    }
                    else
                    {
                        await authenticate.LogOff();
                        // The stack is popped to root before the main page is replaced with the
                        // login page, inside a navigation page so its own pushes work.
                        await _navigation.PopToRootAsync();
                        Application.Current.MainPage = new NavigationPage(new LogInPage());
                    }
                    break;
            }
        }
        public async Task NavigateToChatPage()
        {
            await _navigation.PushAsync(new ChatPage());
        }
        void NavigateToMainPage()
        {
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
        async Task NavigateToPreferencePage()
        {
            // Tablets get a separate preferences page; every other idiom gets the standard one.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                await _navigation.PushAsync(new PreferencesPageTablet());
            }
            else
            {
                await _navigation.PushAsync(new PreferencesPage());
            }
        }
        /// <summary>
        /// GetLoggedInUser is called outside the try, so its exceptions reach the caller. Initials
        /// put the family name's first letter before the given name's: GivenName "Sam" with
        /// FamilyName "Lee" gives "Sam" and "LS". With no given name the Guest resource is shown
        /// with its first letter. Any exception inside the try sets "NA".
        /// </summary>
        public void LoadUserData()
        {
            userInfo = authenticate.GetLoggedInUser();
            try
            {
                if (userInfo != null && !string.IsNullOrEmpty(userInfo.GivenName))
                {
                    if (!string.IsNullOrEmpty(userInfo.FamilyName))
                    {
                        ProfileUserName = userInfo.GivenName;
                        Initial = userInfo.FamilyName.Substring(0, 1) + userInfo.GivenName.Substring(0, 1);
                    }
                    else
                    {
                        ProfileUserName = userInfo.GivenName;
                        Initial = userInfo.GivenName.Substring(0, 1);
                    }
                }
                else
                {
                    ProfileUserName = Resources.AppResources.Guest;
                    Initial = ProfileUserName.Substring(0, 1);
                }
            }
            catch (Exception ex)
            {
                ProfileUserName = Resources.AppResources.NotAvailable;
                Initial = "NA";
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// When offline nothing happens and the current list stays. A response whose
        /// DecisionTreeList is null also keeps the current list. Errors are written to the console
        /// and shown as a generic error only while InHomePage is true.
        /// </summary>
        public async Task AddDecisionTrees()
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                try
                {
                    DecisionTree listDecisionTrees = await homeManager.AddDecisionTrees();
                    if (listDecisionTrees.DecisionTreeList != null)
                    {
                        DecisionTreeList = listDecisionTrees.DecisionTreeList;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    if (InHomePage)
                        App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
                }
            }
        }

        /// <summary>
        /// The setter starts NavigateFromMenu without awaiting it, so it returns before navigation
        /// finishes. It raises no change notification; ResetSelectedItem does that itself.
        /// </summary>
        public HomeMenuItem SelectedMenuItem
        {
            get { return selectedMenuItem; }
            set
            {
                selectedMenuItem = value;
                if (selectedMenuItem != null)
                {
                    NavigateFromMenu((int)selectedMenuItem.Id, selectedMenuItem.Title);
                }
            }
        }
        HomeMenuItem selectedMenuItem;
    }
}
