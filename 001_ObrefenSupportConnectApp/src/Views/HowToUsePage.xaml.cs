/*
 * Code-behind that loads its XAML layout and then binds the page to a HowToUseViewModel, so the
 * XAML bindings resolve against that view model.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obrefen.Support.ConnectApp.Resources;
using Obrefen.Support.ConnectApp.ViewModels;
using Obrefen.Support.ConnectApp.UserControls;

namespace Obrefen.Support.ConnectApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HowToUsePage : ContentPage
    {
        private HowToUseViewModel howToUseViewModel;
        public List<String> MyDataSource { get; set; }
        public HowToUsePage()
        {
            InitializeComponent();
            // The view model receives this page's Navigation object, so it shares this page's
            // navigation stack.
            this.howToUseViewModel = new HowToUseViewModel(Navigation);
            BindingContext = this.howToUseViewModel;
        }
    }
}
