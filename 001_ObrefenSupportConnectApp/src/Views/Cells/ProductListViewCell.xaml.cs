/*
 * A list view cell whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductListViewCell : ViewCell
	{
		public ProductListViewCell()
		{
			// Builds the cell's view from the XAML markup.
			InitializeComponent();
		}
	}
}
