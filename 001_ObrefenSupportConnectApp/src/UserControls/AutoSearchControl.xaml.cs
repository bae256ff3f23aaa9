/*
 * A page where the user types a product model number. Once the text has at least two characters,
 * it fetches matching product names from ProductListService and shows them in SearchList. Tapping
 * a suggestion passes it to every ChatPage view model on the navigation stack and pops this page.
 * Text changes go through LoadSearchResults, which sets the fields that the tap handler and later
 * text changes read. isSearched and isItemTapped stop a text change caused by a tap from starting
 * another search. The focus and visibility handlers find the chat page six parents up, reset its
 * list offset and resize gridAutofill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Renderer;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.ViewModels;
namespace Obrefen.Support.ConnectApp.UserControls
{


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoSearchControl : ContentPage
    {
        /// <summary>
        /// Set only by a tap. Once true, later text changes search only if the text differs from
        /// alreadySearchString.
        /// </summary>
        private bool isSearched;
        /// <summary>
        /// Set by a tap so the TextChanged raised by assigning SearchContent.Text there hides the
        /// list instead of searching. Only the isSearched branch of the text handler clears it.
        /// </summary>
        private bool isItemTapped;
        private IEnumerable<string> results;
        private string alreadySearchString = string.Empty;
        /// <summary>
        /// Holds the last list of suggestions shown, which the tap handler filters.
        /// </summary>
        private IEnumerable<string> ProductDataList = new List<string>();
        /// <summary>
        /// LoadSearchResults raises gridAutofill to at least this height. Shrinking by
        /// SearchList.Height happens only when the grid is at least this tall.
        /// </summary>
        private const int GridHeightConst = 300;

        public AutoSearchControl(string ModelNo)
        {
            InitializeComponent();
            SearchContent.Text = ModelNo;
            // The handler is attached after the initial text is set, so the ModelNo passed in does
            // not start a search.
            SearchContent.TextChanged += async (sender, e) => await SearchContent_TextChanged(sender, e);
            SearchList.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //To keep cursor at end of text and focus search bar
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                // A null Text puts the cursor at 0.
                SearchContent.CursorPosition = SearchContent.Text?.Length ?? 0;
                SearchContent.Focus();
            });


            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.Green;
            NavigationPage.SetHasBackButton(this, false);
        }

        // reset chat list position when focus is lost
        public void Handle_Focused(object sender, FocusEventArgs e)
        {
            // If the page is not six parents below a ChatPage, the cast yields null and nothing
            // changes. The reset runs only when the event reports not focused.
            var chatPage = this?.Parent?.Parent?.Parent?.Parent?.Parent?.Parent as ConnectApp.Views.ChatPage;

            if (chatPage != null && !e.IsFocused)
            {
                chatPage.ChatListProperty.TranslationY = 0;
            }
        }

        // on unfocused reset to original position of chat list
        public void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            var chatPage = this?.Parent?.Parent?.Parent?.Parent?.Parent?.Parent as ConnectApp.Views.ChatPage;

            if (chatPage != null && !e.IsFocused)
            {
                chatPage.ChatListProperty.TranslationY = 0;
                SearchList.IsVisible = false;

                // The grid gives back the list's height only while it is at its enlarged size.
                if (gridAutofill.Height >= GridHeightConst)
                {
                    gridAutofill.HeightRequest -= SearchList.Height;
                }
            }
        }

        // when user press done from keyboard
        public void Handle_Completed(object sender, EventArgs e)
        {
        }


        private async Task SearchContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Do auto suggestions here

            try
            {
                // With fewer than two characters, no service call is made, the cached suggestions
                // are dropped and the list is hidden.
                if (SearchContent.Text.Length >= 2)
                {
                    // before enter chnaged
                    if (isSearched)
                    {
                        // For example, if alreadySearchString is "AB12" and the text becomes
                        // "AB123", a new search runs. Text equal to the last search, or text set
                        // by a tap, only hides the list.
                        if (alreadySearchString != SearchContent.Text && !isItemTapped)
                        {
                            await LoadSearchResults();
                            // This is checked after the awaited search because the text may have
                            // been cleared in the meantime.
                            if ((sender as SearchEntry).Text.Length == 0)
                            {
                                SearchList.IsVisible = false;
                                if (gridAutofill.Height >= GridHeightConst)
                                {
                                    gridAutofill.HeightRequest -= SearchList.Height;
                                }
                            }
                        }
                        else
                        {
                            isItemTapped = false;
                            SearchList.IsVisible = false;
                        }

                    }
                    else
                    {

                        if (!isItemTapped)
                        {
                            await LoadSearchResults();
                        }
                        else
                        {
                            SearchList.IsVisible = false;
                        }

                    }
                }
                else
                {
                    ProductDataList = new List<string>();
                    SearchList.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        // keep only user's selected item in suggested list and then go back to chat.
        private void ProductList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is string))
                return;

            isItemTapped = true;
            SearchContent.Text = (e.Item as string);
            alreadySearchString = SearchContent.Text;
            isSearched = true;
            // Narrows the shown items to those equal to the tapped string.
            SearchList.ItemsSource = ProductDataList.Where(c => c.Equals((e.Item as string)));
            SearchList.IsVisible = false;
            // The pop starts here, before the grid adjustment below runs.
            NavigationToLAForm();

            if (gridAutofill.Height >= GridHeightConst)
            {
                gridAutofill.HeightRequest -= SearchList.Height;
                gridAutofill.HeightRequest += lblError.Height;
            }
        }

        private void SearchList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Reacts only when the list becomes hidden, not when it is shown.
            if (e.PropertyName == "IsVisible" && !SearchList.IsVisible)
            {
                // Find ChatPage to move it to center.
                var chatPage = this?.Parent?.Parent?.Parent?.Parent?.Parent?.Parent as ConnectApp.Views.ChatPage;

                if (chatPage != null)
                {
                    if (gridAutofill.Height >= GridHeightConst)
                    {
                        gridAutofill.HeightRequest -= SearchList.Height;
                        gridAutofill.HeightRequest += lblError.Height;
                    }
                    chatPage.ChatListProperty.TranslationY = 0;
                }
            }
        }


        private async Task<IEnumerable<string>> GetProductInfo(string searchText)
        {
            var productListService = new ProductListService();
            var resultsJson = await productListService.ProductInfo(searchText);
            var data = JsonConvert.DeserializeObject<ProductData>(resultsJson);
            // Keeps the service's order and maps each entry to DB_Product_Name. A failing call or
            // bad JSON throws into the caller's catch.
            var products = data.data.Select(x => x.DB_Product_Name).ToList();

            return products;
        }

        //load list of suggastion based on product name
        private async Task LoadSearchResults()
        {

            try
            {
                // Assigns ItemsSource, ProductDataList and alreadySearchString together, so a
                // later tap filters the same list that is shown and the same text is not searched
                // twice. A reply for text that has since changed is dropped.
                var searchText = SearchContent.Text;
                var found = await GetProductInfo(searchText);
                if (searchText != SearchContent.Text)
                {
                    return;
                }
                results = found;
                SearchList.ItemsSource = results;
                ProductDataList = results;
                alreadySearchString = SearchContent.Text;
                // The list is shown only when at least one name came back.
                SearchList.IsVisible = results != null && results.ToList().Count > 0;
                if (gridAutofill.Height < GridHeightConst)
                {
                    // Grows the grid, but never shrinks it here.
                    gridAutofill.HeightRequest = GridHeightConst;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Reports the exception to App Center tagged with this method's name, then shows
                // the chat view model's generic error.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Method", "AutoSearch::LoadSearchResults()" } });
                App.Container.Resolve<ChatPageViewModel>().DisplayGenericError();
            }  
        }

        // refresh chat page bindig context and tirgger event.
        private void NavigationToLAForm()
        {
            // Each ChatPage found on the stack is marked as in model selection and given the
            // current text as the selected model number.
            foreach (var navPage in Navigation?.NavigationStack)
            {
                if (navPage.GetType() == typeof(ConnectApp.Views.ChatPage))
                {
                    (navPage.BindingContext as ConnectApp.ViewModels.ChatPageViewModel).IsInModelSelection = true;
                    (navPage.BindingContext as ConnectApp.ViewModels.ChatPageViewModel).RaiseModelNoSelected(SearchContent.Text);
                }
            }
            // PopAsync is not awaited, so the method returns before the page is removed.
            Navigation.PopAsync();
        }
    }
}
