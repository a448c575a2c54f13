/*
 * Code-behind for a configuration page bound to a ConfigViewModel. Each time the page appears it
 * asks the view model to load its items and marks it loaded, and it clears that flag when the page
 * disappears. Tapping a list row runs the command of the row's ListItem and then clears the list
 * selection.
 */
using PrinoVo.ViewModels;
using PrinoVo.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        public ConfigViewModel ViewModel { get; }

        // constructor with no parameters
        public ConfigPage()
        {
            InitializeComponent();
        }

        //constructor with parameters
        public ConfigPage(ConfigViewModel viewModel)
        {
            InitializeComponent();

            // The same instance is the XAML binding source and the object the lifecycle handlers
            // use.
            BindingContext = ViewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.LoadItemsCommand.Execute(null);
            ViewModel.IsLoaded = true;
        }

        protected override void OnDisappearing()
        {
            ViewModel.IsLoaded = false;
            base.OnDisappearing();
        }

        void ViewCell_Tapped(object sender, EventArgs e)
        {
            var view = sender as StackLayout;
            //Sender includes your data and you are cast it to ListItem
            if (!(view.BindingContext is ListItem item)) return;
            item.OnClicked.Execute(null);

            // Clearing the selection removes the row highlight once the item's command has run.
            ItemsListView.SelectedItem = null;
        }
    }
}
