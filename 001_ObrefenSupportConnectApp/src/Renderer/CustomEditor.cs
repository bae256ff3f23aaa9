namespace Obrefen.Support.ConnectApp.Renderer
{
    using Xamarin.Forms;

    /// <summary>
    /// Custom Editor renderer
    /// </summary>
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Adds no members; exists so a platform renderer can target it.
        /// </summary>
        public CustomEditor(): base()
        {
        }
    }
}
