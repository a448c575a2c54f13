/*
 * Page code-behind that creates its view model, binds the page to it, and sets the model's
 * IsLoaded true while shown, false once hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		public ViewModels.AboutViewModel ViewModel { get; }

		public AboutPage()
		{			
			// The binding context is set before InitializeComponent, so XAML bindings find the
			// view model as they are created.
			BindingContext = ViewModel = new ViewModels.AboutViewModel();
			InitializeComponent();
		}
		#region Overrides
		protected override void OnAppearing()
		{
			base.OnAppearing();

			ViewModel.IsLoaded = true;
		}
		protected override void OnDisappearing()
		{
			ViewModel.IsLoaded = false;
			base.OnDisappearing();
		}
		#endregion
	}
}
