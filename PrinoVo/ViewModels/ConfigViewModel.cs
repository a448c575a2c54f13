/*
 * Builds the rows of one car's settings pages. The menu name given at construction decides whether
 * LoadItems fills the two unit choices or the main list. Rows of the main list open sub pages, ask
 * before sending a command to the car, or only show a value. Each load rebuilds the rows from the
 * car's items and the saved settings of that moment. SetUnitFormat stores the chosen format, tells
 * the car and leaves the unit page.
 */
using PrinoVo.Helpers;
using PrinoVo.Models;
using PrinoVo.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PrinoVo.ViewModels
{
    /// <summary>
    /// A settings menu of one car: "main", or "unitformat" for the choice of units.
    /// </summary>
    public class ConfigViewModel : BaseViewModel
    {
        private readonly string menu;

        public SmartMeasureCar SmartMeasureCar { get; set; }
        public ObservableCollection<ListItem> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ConfigViewModel(SmartMeasureCar smartMeasureCar, string menu)
        {
            this.SmartMeasureCar = smartMeasureCar;
            this.menu = menu;
            // Any menu name other than "unitformat" gets the main settings title, and LoadItems
            // fills the main list for it too.
            Title = Translation.Translation.GetTranslation(menu == "unitformat" ? "CaptionSettingsUnitFormat" : "CaptionSettings");
            Items = new ObservableCollection<ListItem>();
            // Run on each appearing, so that a row shows its value again after a sub page.
            LoadItemsCommand = new Command(LoadItems);
        }

        private void LoadItems()
        {
            // Clearing first keeps a reload from adding every row a second time.
            Items.Clear();
            if (menu == "unitformat")
            {
                // Each unit row sets its format when tapped; the text under its caption is fixed
                // and does not mark the current choice.
                Items.Add(new ListItem(Translation.Translation.GetTranslation("TextUnitFormatM"), Translation.Translation.GetTranslation("TextUnitFormatMText"),
                    new Command(() => SetUnitFormat(Item.eUnitFormat.METRIC))));
                Items.Add(new ListItem(Translation.Translation.GetTranslation("TextUnitFormatUS"), Translation.Translation.GetTranslation("TextUnitFormatUSText"),
                    new Command(() => SetUnitFormat(Item.eUnitFormat.NON_METRIC))));
                return;
            }

            // Rows that open a page push it on the app's main navigation page, so Back returns to
            // this list.
            Items.Add(new ListItem(Translation.Translation.GetTranslation("TextDisplayedDatas"), Translation.Translation.GetTranslation("TextDisplayedDatasText"),
                new Command(() => Application.Current.MainPage.Navigation.PushAsync(new ConfigDisplayPage()))));
            // The text shows the saved format: the metric text for METRIC, and the US text for any
            // other value.
            Items.Add(new ListItem(Translation.Translation.GetTranslation("TextUnitFormat"),
                Translation.Translation.GetTranslation(Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? "TextUnitFormatMText" : "TextUnitFormatUSText"),
                new Command(() => Application.Current.MainPage.Navigation.PushAsync(new ConfigPage(new ConfigViewModel(SmartMeasureCar, "unitformat"))))));
            // The caption and text are copied from the car's items when the list is loaded, so a
            // later change to an item shows only after the next load.
            Items.Add(new ListItem(SmartMeasureCar.Address.Header, SmartMeasureCar.Address.ValueString,
                new Command(() => Application.Current.MainPage.Navigation.PushAsync(new ConfigAddressPage(new ConfigAddressViewModel(SmartMeasureCar, ConfigAddressViewModel.eConfigAddressType.CAR))))));
            Items.Add(new ListItem(SmartMeasureCar.LokAddress.Header, SmartMeasureCar.LokAddress.ValueString,
                new Command(() => Application.Current.MainPage.Navigation.PushAsync(new ConfigAddressPage(new ConfigAddressViewModel(SmartMeasureCar, ConfigAddressViewModel.eConfigAddressType.LOK))))));
            Items.Add(new ListItem(SmartMeasureCar.LokAddressAuto.Header, SmartMeasureCar.LokAddressAuto.ValueString,
                new Command(async () =>
                {
                    // Nothing is sent and nothing changes unless the user answers Yes.
                    if (await Ask("CaptionLokAddressAuto", "TextLokAddressAutoQuestion"))
                    {
                        // The other mode: automatic becomes manual and manual automatic.
                        byte auto = (byte)(SmartMeasureCar.LokAddressAuto.Value == 0 ? 1 : 0);
                        // The current loco address is sent again with only the mode changed. The
                        // local value is then set to the new mode, for example from 0 to 1, or
                        // from 1 or any other value to 0.
                        SmartMeasureCar.SendLokAddress((UInt32)SmartMeasureCar.LokAddress.Value, auto);
                        SmartMeasureCar.LokAddressAuto.Value = auto;
                        // The row's text was copied at load time, so the list is rebuilt here to
                        // show the new mode.
                        LoadItems();
                    }
                })));
            Items.Add(new ListItem(Translation.Translation.GetTranslation("TextDistanceReset"), Translation.Translation.GetTranslation("TextDistanceResetText"),
                new Command(async () =>
                {
                    if (await Ask("CaptionDistanceReset", "TextDistanceResetQuestion"))
                        SmartMeasureCar.SendResetDistance();
                })));
            Items.Add(new ListItem(Translation.Translation.GetTranslation("TextCalibration"), Translation.Translation.GetTranslation("TextCalibrationText"),
                new Command(async () =>
                {
                    if (await Ask("CaptionCalibration", "TextCalibrationQuestion"))
                        SmartMeasureCar.SendCalibration();
                })));
            // Firmware, time and version only show a value; their commands are empty because every
            // ListItem takes a command.
            Items.Add(new ListItem(SmartMeasureCar.Firmware.Header, SmartMeasureCar.Firmware.ValueString, new Command(() => { })));
            Items.Add(new ListItem(SmartMeasureCar.Time.Header, SmartMeasureCar.Time.ValueString, new Command(() => { })));
            // The version is asked of the platform head through the App.
            Items.Add(new ListItem(Translation.Translation.GetTranslation("TextVersion"), ((App)Application.Current).GetVersion(), new Command(() => { })));
        }

        /// <summary>
        /// Asks Yes or No; only Yes gives true.
        /// </summary>
        private Task<bool> Ask(string caption, string question)
        {
            return Application.Current.MainPage.DisplayAlert(Translation.Translation.GetTranslation(caption), Translation.Translation.GetTranslation(question),
                Translation.Translation.GetTranslation("TextYes"), Translation.Translation.GetTranslation("TextNo"));
        }

        private void SetUnitFormat(Item.eUnitFormat unitFormat)
        {
            Settings.DistanceUnitFormat = unitFormat;
            SmartMeasureCar.ChangedUnitFormat();
            // Leaves the unit page, returning to the main settings page that pushed it.
            Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
