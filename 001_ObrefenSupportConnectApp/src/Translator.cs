using System.ComponentModel;
using Obrefen.Support.ConnectApp.Resources;

namespace Obrefen.Support.ConnectApp
{
    /// <summary>
    /// Gives the text of a resource key in the current AppResources.Culture, so XAML can bind to
    /// [key]; Invalidate refreshes every such binding after the culture changes.
    /// </summary>
    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; } = new Translator();

        public string this[string key] => TranslationHelper.Translate(key, AppResources.Culture);

        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
