/*
 * Holds the text shown by a details page and raises change notifications through the base setter.
 */
namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class AboutDetailsViewModel : BaseViewModel
    {
        string content;
        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value); }
        }
    }
}
