/*
 * Holds one help entry: a title, an image name and a description.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class HowToUse
    {
        public string Title { get; set; }
        public string ImageName { get; set; }
        public string Description { get; set; }
    }
}
