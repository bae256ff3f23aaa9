/*
 * Drives a chat entry cell that, when product search is on, suggests product names from a remote
 * lookup as the user types and lets a message be sent only when it matches a suggestion. The cell
 * finds its ChatPage and ChatPageViewModel four Parent levels up. OnAppearing must run first,
 * since it adopts that view model as the binding context and copies its product-search flag. Text
 * changes call LoadSearchResults, which stores the results and fills the suggestion list; tapping
 * a suggestion writes it into the entry, and flags let the TextChanged event this causes skip a
 * new search. Send or Completed checks the text against the stored results before handing it to
 * the view model and collapsing the input grid.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Renderer;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuggestionEntryViewCell : ViewCell
    {

        /// <summary>
        /// Set when a suggestion is tapped and cleared after a successful send; while set, typing
        /// searches again only when the text differs from alreadySearchString.
        /// </summary>
        bool isSearched;
        /// <summary>
        /// Raised by ProductList_ItemTapped before it writes the entry text, so the TextChanged
        /// call that the write triggers is consumed without searching; whichever branch sees the
        /// flag resets it to false.
        /// </summary>
        bool isItemTapped;
        /// <summary>
        /// Last completed lookup result; null until a search succeeds, and OnSendClicked treats it
        /// as the set of names the entry must match.
        /// </summary>
        IEnumerable<string> results;
        /// <summary>
        /// Copied from the view model in OnAppearing; it stays false if the ancestor's binding
        /// context is not a ChatPageViewModel, so the cell then accepts any non-blank text and
        /// never searches.
        /// </summary>
        bool isProductSearchEnabled;
        public void Handle_Focused(object sender, FocusEventArgs e)
        {
            // The ChatPage is expected four Parent levels up; if any level is missing or of
            // another type, page is null and nothing moves.
            var page = this?.Parent?.Parent?.Parent?.Parent as ChatPage;

            if (page != null)
            {
                if (e.IsFocused)
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // On Android the chat list is shifted 200 units up while the entry has
                        // focus; other platforms leave it in place.
                        page.ChatListProperty.TranslationY = -200;
                    }
                }
                else
                {
                    page.ChatListProperty.TranslationY = 0;
                    
                }
            }
        }

        public void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            var page = this?.Parent?.Parent?.Parent?.Parent as ChatPage;

            if (page != null)
            {
                if (e.IsFocused)
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        page.ChatListProperty.TranslationY = -200;
                    }
                }
                else
                {
                    // Losing focus restores the chat list; on iOS the suggestion list is also
                    // hidden, while on other platforms it stays until the text changes.
                    page.ChatListProperty.TranslationY = 0;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        SearchList.IsVisible = false;
                    }
                   
                }
            }
        }

        /// <summary>
        /// Text that the displayed results belong to, also set to a tapped suggestion; compared
        /// with the entry so the same search is not repeated.
        /// </summary>
        private string alreadySearchString = string.Empty;

        private List<string> productDataList = new List<string>();

        public SuggestionEntryViewCell()
        {
            InitializeComponent();
            SearchContent.TextChanged += (sender, e) => { SearchContent_TextChanged(sender, e); };
            
        }

        protected override void OnAppearing()
        {
            
            base.OnAppearing();

            // Only a ChatPageViewModel ancestor is adopted; otherwise the cell keeps its current
            // binding context and product search stays off.
            var parentBindingType = this?.Parent?.Parent?.Parent?.Parent?.BindingContext?.GetType();
            
            if (parentBindingType == typeof(ChatPageViewModel))
            {
                BindingContext = this?.Parent?.Parent?.Parent?.Parent?.BindingContext;
                ChatPageViewModel viewModelValue = (BindingContext as ChatPageViewModel);
                isProductSearchEnabled = viewModelValue.ShouldDisplayProductSearch;
            }
        }

        async void SearchContent_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                // Clearing the entry hides the suggestions without running a lookup.
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    SearchList.IsVisible = false;
                    Console.WriteLine("New Text Value:" + e.NewTextValue);
                    return;
                }

                //  Minimum 2 characters to be entered in the entry view to perform autocomplete
                if (SearchContent.Text.Length >= 2 && isProductSearchEnabled)
                {

                    //If already searched
                    if (isSearched)
                    {
                        //  Ignore if condition if search method is triggered internal for tapped item in list
                        if (alreadySearchString != SearchContent.Text && !isItemTapped)
                        {
                            // Example: after tapping "Abc", alreadySearchString is "Abc"; typing
                            // "Abc 5" differs, so a new lookup runs, while the TextChanged from
                            // the tap itself was skipped through isItemTapped.
                            await LoadSearchResults();

                            Console.WriteLine("New Text Value:" + e.NewTextValue);
                            Console.WriteLine("old Text Value:" + e.OldTextValue);
                            Console.WriteLine("AlreadySearchedString:" + alreadySearchString);
                            Console.WriteLine("AlreadySearchedString Length:" + alreadySearchString.Length);
                            Console.WriteLine("Search content text:" + SearchContent.Text);
                            Console.WriteLine("Search content text Length:" + SearchContent.Text.Length);
                            Console.WriteLine("=================");

                            // Checked after the await because the entry may have been cleared
                            // while the lookup was running.
                            if (SearchContent.Text.Length == 0)
                            {
                                SearchList.IsVisible = false;
                            }
                        }
                        else
                        {
                            // Consumes the tap flag, or ignores unchanged text, so the next real
                            // keystroke searches normally.
                            isItemTapped = false;
                            Console.WriteLine("!!! IsSearched :Don't show me: !!!");
                        }
                    }
                    else
                    {
                        if (!isItemTapped)
                        {
                            // Before any tap, every change that leaves two or more characters
                            // triggers a lookup.
                            await LoadSearchResults();
                            Console.WriteLine("IsItemTapped:" + isItemTapped);
                        }
                        else
                        {
                            // On a first tap isSearched is still false when the assigned text
                            // fires this handler, because ProductList_ItemTapped sets isSearched
                            // only after assigning the text, so the flag is cleared here.
                            isItemTapped = false;
                            Console.WriteLine("!!! :Don't show me: !!!");
                        }
                    }

                }
                else
                {
                    // With fewer than two characters, or with product search off, the list is
                    // hidden and no lookup runs.
                    SearchList.IsVisible = false;
                    Console.WriteLine("Triggered: === zero");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Method to assign value of list to entry based on selected value from list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a string item are ignored.
            if (!(e.Item is string))
            {
                return;
            }
            // Must be set before the Text assignment, because that assignment raises TextChanged,
            // which reads this flag.
            isItemTapped = true;
            SearchContent.Text = e.Item as string;
            alreadySearchString = SearchContent.Text;
            isSearched = true;
            SearchList.ItemsSource = productDataList.Where(c => c.Equals(e.Item as string));
            SearchList.IsVisible = false;
        }

        /// <summary>
        /// Method to assign value of entry to request prompt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSendClicked(object sender, System.EventArgs e)
        {
            
            // Unlike the other ancestor lookups this one has no null checks, so the cell must sit
            // four levels below a parent.
            var _chatPageViewModel = this.Parent.Parent.Parent.Parent.BindingContext as ChatPageViewModel;

            if (isProductSearchEnabled)
            {
                // No lookup has succeeded yet, so sending is refused unless the view model reports
                // a prepopulated value; in that case control falls through to the length check.
                if (results == null && !_chatPageViewModel.IsPrepopulated)
                {
                    SearchList.IsVisible = false;
                    SetErrorMesasage();
                    return;
                }
                else if (results != null && !results.Any(p => p.ToString().Equals(SearchContent.Text, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Results exist but the typed text equals none of them, ignoring case, so free
                    // text cannot be sent while product search is on.
                    SearchList.IsVisible = false;
                    SetErrorMesasage();
                    return;
                }
                else if (SearchContent.Text.Trim().Length >= 2)
                {
                    // A matched name still needs two non-space characters and a ChatPage ancestor;
                    // otherwise the click does nothing and shows no error.
                    if (this?.Parent?.Parent?.Parent?.Parent?.GetType() == typeof(ChatPage))
                    {
                        _chatPageViewModel.SendMessage(SearchContent.Text.Trim());
                        _chatPageViewModel.IsTextValueSubmitted = true;
                        ShowHideGridAutoFill();
                        // Reset so that typing after a send searches without comparing against the
                        // old string.
                        isSearched = false;
                    }
                }
            }
            else
            {
                // Without product search any non-blank text is accepted; null or whitespace-only
                // text shows the error.
                if (String.IsNullOrEmpty(SearchContent.Text?.Trim()))
                {
                    SetErrorMesasage();
                    return;
                }
                else
                {
                    _chatPageViewModel.SendMessage(SearchContent.Text.Trim());
                    _chatPageViewModel.IsTextValueSubmitted = true;
                    ShowHideGridAutoFill();
                }
            }


        }

        /// <summary>
        /// Method to send suggestion for each press of enter and submit button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Handle_Completed(object sender, EventArgs e)
        {
            // Pressing return runs the same checks and send as the button.
            OnSendClicked(sender, e);
        }

        /// <summary>
        /// Method to get product info from Obrefen API
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private async Task<IEnumerable<string>> GetProductInfo(string searchText)
        {
            // The service returns raw JSON text, which is parsed into ProductData and reduced to
            // the product name of each entry.
            ProductListService productResult = new ProductListService();
            var productList = await productResult.ProductInfo(searchText);
            var productResponse = JsonConvert.DeserializeObject<ProductData>(productList);
            return productResponse.data.Select(x => x.DB_Product_Name).ToList();
        }

        private void ShowHideGridAutoFill()
        {
            // Both zero height and hidden, so the row stops taking space after a send.
            gridAutofill.HeightRequest = 0;
            gridAutofill.IsVisible = false;
        }

        private async Task LoadSearchResults()
        {
            try
            {
                // Saving results here is what OnSendClicked later checks the entry against; if the
                // call throws, or the text has changed by the time it answers, results keeps its
                // previous value.
                var searchText = SearchContent.Text;
                var found = await GetProductInfo(searchText);
                // Example: a lookup for "ab" that answers after the user typed "abc" is discarded,
                // so only the "abc" answer is kept.
                if (searchText != SearchContent.Text)
                {
                    return;
                }
                results = found;
                SearchList.ItemsSource = results;
                alreadySearchString = SearchContent.Text;
                // The send button and suggestion list are enabled only when at least one name came
                // back; an empty answer disables sending.
                imgSendButton.IsEnabled = SearchList.IsVisible = results != null && results.ToList().Count > 0 ? true : false;
                
                // A successful lookup clears any prompt error shown on the chat page.
                if (this?.Parent?.Parent?.Parent?.Parent?.GetType() == typeof(ChatPage))
                {
                    (this.Parent.Parent.Parent?.Parent.BindingContext as ChatPageViewModel).IsErrorvisible = false;
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                // Failures are logged and reported to App Center Crashes, tagged with this
                // method's name.
                Crashes.TrackError(ex, new Dictionary<string, string> {{ "Method", "SuggestionEntry::LoadSearchResults()" }});
            }
        }

        private void SetErrorMesasage()
        {
            // The view model chooses the prompt message from whether product search is on.
            if (this?.Parent?.Parent?.Parent?.Parent?.GetType() == typeof(ChatPage))
            {
                (this.Parent.Parent.Parent?.Parent.BindingContext as ChatPageViewModel).SetErrorMesasageForPrompt(isProductSearchEnabled);
            }
        }
    }
}
