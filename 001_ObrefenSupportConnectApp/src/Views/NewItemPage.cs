using System;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Views
{
    /// <summary>
    /// Takes the text and description of a new item; Save sends it as "AddItem", which
    /// ItemsViewModel adds to its list and data store.
    /// </summary>
    public class NewItemPage : ContentPage
    {
        public Item Item { get; } = new Item { Id = Guid.NewGuid().ToString() };

        public NewItemPage()
        {
            var text = new Entry();
            text.SetBinding(Entry.TextProperty, nameof(Item.Text));
            var description = new Editor();
            description.SetBinding(Editor.TextProperty, nameof(Item.Description));
            var save = new Button { Text = "Save" };
            save.Clicked += async (sender, e) =>
            {
                MessagingCenter.Send(this, "AddItem", Item);
                await Navigation.PopModalAsync();
            };

            BindingContext = Item;
            Content = new StackLayout { Padding = 15, Children = { text, description, save } };
        }
    }
}
