/*
 * Pairs an image URL with label text for a button.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class ButtonImageInfo
    {
        public string URL { get; set; }

        public string LabelTxt { get; set; }
    }
}
