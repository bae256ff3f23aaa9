/*
 * Holds one selected country name as a string.
 */
namespace Obrefen.Support.ConnectApp.Models
{
    public class SelectedCountry
    {
        
        public string Country { get; set; }
        
    }
}
