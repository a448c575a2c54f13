/*
 * Supplies the About page with a translated title, the app version read from the running App, and
 * a command that opens a web page.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrinoVo.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private string appVersion = string.Empty;

        public string AppVersion
        {
            get => appVersion;

            set
            {
                SetProperty(ref appVersion, value);
            }
        }

        public AboutViewModel()
        {
            Title = Translation.Translation.GetTranslation("CaptionAbout");
            AppVersion = ((App)Application.Current).GetVersion();

            // Tries the Xamarin.Essentials launcher first and falls back to Device.OpenUri if that
            // throws; an exception from the fallback is swallowed, so the command does not raise
            // it to the caller.
            OpenWebCommand = new Command(() => {
                try
                {
                    Xamarin.Essentials.Launcher.OpenAsync("https://www.modelshop.example");
                }
                catch (Exception)
                {
                    try
                    {
                        Device.OpenUri(new Uri("https://www.modelshop.example"));
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public ICommand OpenWebCommand { get; }
    }
}
