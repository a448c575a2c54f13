/*
 * Hosts an address-editing view bound to a view model, putting focus on the address entry whenever
 * the page appears. The page sets the view model's IsLoaded flag while it is shown. The save
 * button stores the address through the view model, then leaves the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrinoVo.ViewModels;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigAddressPage : ContentPage
    {
        public ConfigAddressViewModel ViewModel { get; }


        public ConfigAddressPage()
        {
            InitializeComponent();
            this.Appearing += ConfigAddressPage_Appearing;
        }

        public ConfigAddressPage(ConfigAddressViewModel viewModel)
        {
            InitializeComponent();

            // The same instance serves the XAML bindings and the code-behind calls.
            BindingContext = ViewModel = viewModel;
            this.Appearing += ConfigAddressPage_Appearing;
        }

        private void ConfigAddressPage_Appearing(object sender, EventArgs e)
        {
            EntryAddress.Focus();
        }

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            ViewModel.SaveAdress();
            // The save runs before the pop, which is not awaited.
            Application.Current.MainPage.Navigation.PopAsync();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // IsLoaded stays true only between appearing and disappearing.
            ViewModel.IsLoaded = true;
        }
        protected override void OnDisappearing()
        {
            ViewModel.IsLoaded = false;
            base.OnDisappearing();
        }

    }
}
