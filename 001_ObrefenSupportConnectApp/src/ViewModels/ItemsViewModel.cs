/*
 * Keeps an observable list of items loaded from DataStore. It also adds any item that NewItemPage
 * sends through MessagingCenter with the "AddItem" message.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Views;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "Home";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            // Each received item is added to the visible list before it is saved, so the list
            // shows it even if saving fails.
            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                var newItem = item as Item;
                Items.Add(newItem);
                await DataStore.AddItemAsync(newItem);
            });
        }

        /// <summary>
        /// IsBusy stops overlapping loads. The list is cleared before the fetch and stays empty
        /// while it is awaited. If the fetch or adds throw, the error goes to Debug and the list
        /// may be partly filled; finally always clears IsBusy.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
