/*
 * Shows a help page that puts the view model's Document in a full-size web view, and sets the view
 * model's IsLoaded flag while the page is on screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PrinoVo.ViewModels;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            // Bindings and code share one view model instance.
            BindingContext = ViewModel = new HelpViewModel();

            var webview = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Source = ViewModel.Document
            };

            // Must follow InitializeComponent, which creates the StackLayout element from the
            // XAML.
            StackLayout.Children.Add(webview);

        }

        public HelpViewModel ViewModel { get; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.IsLoaded = true;
        }

        protected override void OnDisappearing()
        {
            // Cleared before the base call, mirroring OnAppearing.
            ViewModel.IsLoaded = false;

            base.OnDisappearing();
        }
    }
}
