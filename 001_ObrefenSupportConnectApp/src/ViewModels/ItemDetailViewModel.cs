/*
 * Wraps one Item for a detail view, using its Text as the title; a null item leaves both Title and
 * Item null.
 */
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }

        public ItemDetailViewModel(Obrefen.Support.ConnectApp.Models.Item item = null)
        {
            Title = item?.Text;
            Item = item;
        }
    }
}
