using PrinoVo.Helpers;
using PrinoVo.Models;
using PrinoVo.Views;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PrinoVo.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Opens the address page of the row, types the address and saves it.
        /// </summary>
        static void SaveAddress(Session session, string caption, string typed)
        {
            session.Tap(caption);
            Phone.Until(() => Phone.Top is ConfigAddressPage);
            ConfigAddressPage page = (ConfigAddressPage)Phone.Top;
            // The typed text is set straight on the view model, as the entry would set it.
            Phone.Run(() => page.ViewModel.Address = typed);
            // The first toolbar item saves. The wait for ConfigPage lets the next Tap find the
            // menu on top.
            Phone.Run(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            Phone.Until(() => Phone.Top is ConfigPage);
        }

        [Fact]
        public void TheSettingsMenuShowsTheCarsValues()
        {
            using (Session session = new Session("address=12", "lokaddress=34", "auto=1", "major=2", "minor=3", "patch=4"))
            {
                ConfigPage page = session.OpenSettings();

                Assert.Equal("Settings", Phone.Run(() => page.Title));
                Assert.Equal(new[] { "Displayed data", "Format of unit", "Address", "Loco address", "Automatic loco address", "Reset driven distance",
                    "Calibration", "IoT firmware", "Last connection", "App version" }, Phone.Run(() => page.ViewModel.Items.Select(x => x.Caption).ToArray()));
                // Settings were cleared, so the default is metric.
                Assert.Equal("Metric: km/h, km, and °C", session.Text("Format of unit"));
                Assert.Equal("12", session.Text("Address"));
                Assert.Equal("34", session.Text("Loco address"));
                Assert.Equal("1", session.Text("Automatic loco address"));
                Assert.Equal("2.3.4", session.Text("IoT firmware"));
                Assert.Equal("1.0.0", session.Text("App version"));
            }
        }

        [Fact]
        public void TheUnitFormatIsSavedAndReformatsTheReadings()
        {
            using (Session session = new Session("speed=253"))
            {
                SmartMeasureCar car = session.Page.ViewModel.SmartMeasureCar;
                session.OpenSettings();
                // The format page is also a ConfigPage, so Tap works on its rows.
                session.Tap("Format of unit");
                Phone.Until(() => Phone.Top.Title == "Format units");
                session.Tap("US customary");

                Phone.Until(() => Phone.Top.Title == "Settings");
                Assert.Equal(Item.eUnitFormat.NON_METRIC, Phone.Run(() => Settings.DistanceUnitFormat));
                Assert.Equal("US customary: mph, mi, and °F", session.Text("Format of unit"));
                // The reading from 253 mm/s is expected to be redrawn as 9.9 ips without
                // reconnecting.
                Phone.Until(() => car.Speed001.ValueString == "9.9 ips");
            }
        }

        [Fact]
        public void CentimetresReadInMetresAndFeet()
        {
            Phone.Reset();
            // An Item holds centimetres: 100 reads 1.00 m, and in NON_METRIC 100 / 30.48 gives
            // 3.28 ft.
            Item distance = Phone.Run(() => new Item(Item.eValueType.DISTANCE_010) { Value = 100 });
            Assert.Equal("1.00 m", Phone.Run(() => distance.ValueString));
            Phone.Run(() => distance.UnitFormat = Item.eUnitFormat.NON_METRIC);
            Assert.Equal("3.28 ft", Phone.Run(() => distance.ValueString));
        }

        [Fact]
        public void ADccAddressIsCleanedClampedAndSent()
        {
            using (Session session = new Session())
            {
                session.OpenSettings();
                // Non-digits are dropped, so 12a3 is sent as 123; 12345 is clamped to 9999.
                SaveAddress(session, "Address", "12a3");
                SaveAddress(session, "Address", "12345");

                session.Printed("DCC address 123");
                session.Printed("DCC address 9999");
                Assert.Equal("9999", session.Text("Address"));
            }
        }

        [Fact]
        public void TheLocoAddressIsSentWithModeZero()
        {
            using (Session session = new Session("auto=1"))
            {
                session.OpenSettings();
                SaveAddress(session, "Loco address", "56");

                // Saving a loco address sends mode 0, even though the car was set to auto 1.
                session.Printed("loco address 56 auto 0");
                Assert.Equal("56", session.Text("Loco address"));
            }
        }

        [Fact]
        public void TheLocoAddressModeAsksAndSendsTheOtherMode()
        {
            using (Session session = new Session("lokaddress=7", "auto=1"))
            {
                session.OpenSettings();
                Phone.Answer(true);
                session.Tap("Automatic loco address");

                // Mode 1 turns to 0 and goes out with the current loco address 7.
                session.Printed("loco address 7 auto 0");
                Phone.Until(() => session.Text("Automatic loco address") == "0");
            }
        }

        [Fact]
        public void ResetAsksAndTheDistanceReadsZero()
        {
            using (Session session = new Session("speed=400"))
            {
                SmartMeasureCar car = session.Page.ViewModel.SmartMeasureCar;
                Phone.Until(() => car.Distance001.Value > 0);
                // Speed 0 stops that growth, so after the reset both distance readings can settle
                // at zero.
                session.Car.Set("speed=0");
                session.OpenSettings();
                Phone.Answer(true);
                session.Tap("Reset driven distance");

                session.Printed("reset distance");
                Phone.Until(() => car.Distance001.ValueString == "0 cm" && car.Distance010.ValueString == "0.00 m");
            }
        }

        [Fact]
        public void CalibrationIsSentOnlyOnYes()
        {
            using (Session session = new Session())
            {
                session.OpenSettings();
                Phone.Answer(false);
                session.Tap("Calibration");
                // One second gives a command sent despite No time to be printed.
                Thread.Sleep(1000);
                Assert.DoesNotContain("calibration", session.Log.ToString());

                // The first Answer was used up by the first alert, so Yes is registered again.
                Phone.Answer(true);
                session.Tap("Calibration");
                session.Printed("calibration");
            }
        }
    }
}
