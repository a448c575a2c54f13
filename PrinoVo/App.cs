/*
 * Starts the app on a navigation page over the init page, gives the installed version through the
 * platform head, and stops every car when the app sleeps.
 */
using PrinoVo.Interfaces;
using PrinoVo.Models;
using PrinoVo.Views;
using Xamarin.Forms;

namespace PrinoVo
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new InitPage());
        }

        public string GetVersion()
        {
            return DependencyService.Get<IPlatformSpecificCode>().GetVersion();
        }

        protected override void OnSleep()
        {
            // Lets every car's watchdog report the connection as lost.
            SmartMeasureCar.StopAll();
        }
    }
}
