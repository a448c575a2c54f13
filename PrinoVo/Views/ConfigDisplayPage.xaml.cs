using PrinoVo.Helpers;
using PrinoVo.Models;
using PrinoVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigDisplayPage : ContentPage
    {
        private bool isBusy = false;
        public ConfigDisplayViewModel ViewModel { get; }

        public ConfigDisplayPage()
        {
            // isBusy stays true until the view is built so the bound switches don't fire actions
            // on load.
            isBusy = true;
            BindingContext = ViewModel = new ConfigDisplayViewModel();
            ViewModel.InitItems();
            InitializeComponent();
            isBusy = false;
        }

        public ConfigDisplayPage(ConfigDisplayViewModel viewModel)
        {
            isBusy = true;
            BindingContext = ViewModel = viewModel;
            ViewModel.InitItems();
            InitializeComponent();
            isBusy = false;
        }

        private void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            // The Switch's IsToggled binding fires Toggled while InitializeComponent builds the
            // list; the flag keeps those initial values from running item actions.
            if (isBusy)
                return;

            // With RecycleElement the cell's context is the item currently shown, so the switch
            // always acts on that row. A toggle to the state the item already holds comes from a
            // recycled cell's binding and runs nothing; the user's toggle is kept in the item.
            ListItem item = (ListItem)((Switch)sender).BindingContext;

            if (item != null && item.IsChecked != e.Value)
            {
                item.Text = e.Value ? "1" : "0";
                item.OnClicked.Execute(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsLoaded = true;
        }

        protected override void OnDisappearing()
        {
            // Cleared before the base call so the view model counts as unloaded while the page is
            // hidden.
            ViewModel.IsLoaded = false;
            base.OnDisappearing();
        }
    }
}
