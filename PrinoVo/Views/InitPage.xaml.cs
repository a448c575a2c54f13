/*
 * Waits for a SmartMeasureCar instance to appear after UDP discovery, then replaces the app's main
 * page with a navigation page for it. Each appearance starts discovery and a two-second timer that
 * polls SmartMeasureCar.GetInstance. Once an instance exists, the timer subscribes to its
 * ConnectionLost event, which puts this page back as the main page with the late notice shown.
 * After ten empty ticks, discovery stops and the late notice appears; Retry starts discovery again
 * from a counter of zero.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrinoVo.Models;
using PrinoVo.ViewModels;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitPage : ContentPage
    {
        /// <summary>
        /// Counts empty timer ticks since the last reset; the tenth one (about twenty seconds) goes
        /// above 9.
        /// </summary>
        int counter = 0;
        /// <summary>
        /// Each appearance increments this, and a timer keeps running only while the value it
        /// captured still matches.
        /// </summary>
        int timerCount = 0;

        public InitViewModel ViewModel { get; }

        public InitPage()
        {
            BindingContext = ViewModel = new InitViewModel();
            InitializeComponent();

            ActivityIndicatorIsConnecting.IsRunning = true;
        }

        private void Retry_Clicked(object sender, EventArgs e)
        {
            this.counter = 0;
            this.BlockIsLate.IsVisible = false;
            PrinoVo.Services.UdpTransfer.StartDiscover();
            this.counter = 0;
            this.ActivityIndicatorIsConnecting.IsRunning = true;
        }

        /// <summary>
        /// About and Help share this flag, so a second tap is ignored until the first push
        /// completes.
        /// </summary>
        private bool isBusy;
        private async void About_Clicked(object sender, EventArgs e)
        {
            if (isBusy == true)
            {
                return;
            }
            isBusy = true;

            await Navigation.PushAsync(new AboutPage());

            isBusy = false;
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {
            if (isBusy == true)
            {
                return;
            }
            isBusy = true;

            await Navigation.PushAsync(new HelpPage());

            isBusy = false;
        }

        private async void Info_Clicked(object sender, EventArgs e)
        {
            // Not guarded by isBusy, so repeated taps can push several pages.
            await Application.Current.MainPage.Navigation.PushAsync(new AboutPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            PrinoVo.Services.UdpTransfer.StartDiscover();
            // Each appearance starts over like Retry, and the timer of an earlier appearance stops
            // at its next tick.
            this.counter = 0;
            this.ActivityIndicatorIsConnecting.IsRunning = true;
            int timer = ++this.timerCount;
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                if (timer != this.timerCount)
                    return false;
                // The counter is zero only on the first tick after a reset, which hides a late
                // notice left from before.
                if (this.counter == 0)
                {
                    this.BlockIsLate.IsVisible = false;
                }

                SmartMeasureCar SmartMeasureCar = PrinoVo.Models.SmartMeasureCar.GetInstance();
                if (SmartMeasureCar != null)
                {
                    // Removing before adding keeps a single subscription when the same instance is
                    // found again.
                    SmartMeasureCar.ConnectionLost -= SmartMeasureCar_ConnectionLost;
                    SmartMeasureCar.ConnectionLost += SmartMeasureCar_ConnectionLost;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new NavigationPage(new SmartMeasureCarPage(new ViewModels.SmartMeasureCarViewModel(SmartMeasureCar)));
                    });
                    return (false);
                }
                this.counter++;
                // The timer still returns true here, so later ticks keep polling for an instance
                // and stop discovery again on each tick.
                if (this.counter > 9)
                {
                    PrinoVo.Services.UdpTransfer.StopDiscover();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ActivityIndicatorIsConnecting.IsRunning = false;
                    });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.BlockIsLate.IsVisible = true;
                    });
                }
                return true;
            });

            ViewModel.IsLoaded = true;
        }

        private void SmartMeasureCar_ConnectionLost(object sender, EventArgs e)
        {
            // Unsubscribing stops a later connection loss on this instance from calling this page
            // again.
            if (sender is PrinoVo.Models.SmartMeasureCar)
            {
                (sender as PrinoVo.Models.SmartMeasureCar).ConnectionLost -= SmartMeasureCar_ConnectionLost;
            }

            PrinoVo.Services.UdpTransfer.StopDiscover();
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ActivityIndicatorIsConnecting.IsRunning = false;
            });
            Device.BeginInvokeOnMainThread(() =>
            {
                this.BlockIsLate.IsVisible = true;
            });
            Device.BeginInvokeOnMainThread(() =>
            {
                // This same page instance becomes the main page again, so its OnAppearing restarts
                // discovery and the timer.
                Application.Current.MainPage = new NavigationPage(this);
            });
        }

        protected override void OnDisappearing()
        {
            ViewModel.IsLoaded = false;
            // A 10 makes the next tick of a timer that is still running go above 9 and stop
            // discovery, unless an instance is found first.
            this.counter = 10;
            base.OnDisappearing();
        }
    }
}
