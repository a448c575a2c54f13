using PrinoVo.Models;
using PrinoVo.Translation;
using PrinoVo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartMeasureCarPage : ContentPage
    {
        /// <summary>
        /// Shared by the settings and about handlers, so only one of these pages can be pushed at a
        /// time. It is cleared only after the push completes, which means a second tap during the
        /// navigation animation is ignored.
        /// </summary>
        bool isBusy = false;

        public SmartMeasureCarViewModel ViewModel { get; }

        public SmartMeasureCarPage()
        {
            // A car built with null arguments, so the page can be created without a connected car.
            // The binding context has to be set before InitializeComponent so that the XAML
            // bindings resolve against this view model.
            BindingContext = ViewModel = new SmartMeasureCarViewModel(new SmartMeasureCar(null, null));
            InitializeComponent();
        }

        public SmartMeasureCarPage(SmartMeasureCarViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            InitializeComponent();
        }

        private async void Settings_Clicked(object sender, EventArgs e)
        {
            // Check whether user is not allready pressed a button
            if (isBusy)
                return;
            else
                isBusy = true;

            // Push page with options
            await Navigation.PushAsync(new ConfigPage(new ConfigViewModel(ViewModel.SmartMeasureCar, "main")));

            // Mark Button as not clicked yet
            isBusy = false;
        }

        private async void About_Clicked(object sender, EventArgs e)
        {
            // Check whether user is not all ready pressed a button
            if (isBusy)
                return;
            else
                isBusy = true;

            // Push page with about
            await Navigation.PushAsync(new AboutPage());

            // Mark Button as not clicked yet
            isBusy = false;
        }

        /// <summary>
        /// The previous and next handlers do not check isBusy, so every tap sends a screen command
        /// to the car.
        /// </summary>
        private void DisplayLeft_Clicked(object sender, EventArgs e)
        {
            ViewModel.SmartMeasureCar.SendScreenPrevious();
        }

        private void DisplayRight_Clicked(object sender, EventArgs e)
        {
            ViewModel.SmartMeasureCar.SendScreenNext();
        }

        private void Panel_Clicked(object sender, EventArgs e)
        {
            // Do nothing
        }

        /// <summary>
        /// Call if screen size have changed!
        /// 
        /// This procedure updates the title, that it will contain an short title if the title does not fit or the screen is to small
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // If screen to small use short name by default
            string title = string.Empty;
            // Portrait is taken as the sign of a small device. The short caption is only tried on
            // phones, and an empty translation falls back to the long caption.
            if (width < height)
            {
                // We have an portrait mode and so we are on an small device!

                if (Device.Idiom == TargetIdiom.Phone)
                {
                    title = Translation.Translation.GetTranslation("CaptionSoldera55050Short", false);
                }
            }

            // If no short name was chosen use the long name
            if (String.IsNullOrEmpty(title))
            {
                // We could try it with an long name
                title = Translation.Translation.GetTranslation("CaptionSoldera55050", false);
            }

            // On UWP no title is shown
            if (Device.RuntimePlatform == "UWP")
            {
                // No title at all because the page itself hase an caption
                title = string.Empty;
            }

            // Set the title
            ViewModel.Title = title;

        }


        #region Startup and Destroy Viewmodel

        /// <summary>
        /// Setting IsLoaded here defers loading until the page is visible, and OnDisappearing
        /// resets it so that loading runs again on the next appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // For beeing more flexible with startup if ViewModel is not loaded completely parameters will be loaded here
            ViewModel.IsLoaded = true;
        }

        protected override void OnDisappearing()
        {
            // Reset flag that load events can load again
            ViewModel.IsLoaded = false;

            base.OnDisappearing();
        }

        #endregion
    }
}
