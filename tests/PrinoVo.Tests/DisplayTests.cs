/*
 * Checks the Displayed data page. Its switches hide or show panels of the readings page and save
 * that choice, a drag saves a new index for every panel, and panels saved at one index are both
 * kept. The recycling test works on a single cell made from the list's template and counts how
 * often the row commands run. Tests without a car call Phone.Reset and build the page or view
 * model on the main thread.
 */
using PrinoVo.Helpers;
using PrinoVo.Models;
using PrinoVo.ViewModels;
using PrinoVo.Views;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PrinoVo.Tests
{
    public class DisplayTests
    {
        static ConfigDisplayPage OpenDisplayedData(Session session)
        {
            session.OpenSettings();
            session.Tap("Displayed data");
            Phone.Until(() => Phone.Top is ConfigDisplayPage);
            return (ConfigDisplayPage)Phone.Top;
        }

        [Fact]
        public void ASwitchHidesItsPanelAndIsSaved()
        {
            using (Session session = new Session())
            {
                ConfigDisplayPage page = OpenDisplayedData(session);
                // Runs the row's command with the arguments a switch turned off would give.
                Phone.Run(() => page.ViewModel.Items.Single(x => x.Caption == "Slope").OnClicked.Execute(new ToggledEventArgs(false)));

                Assert.False(Phone.Run(() => Settings.PanelSlopeVisible));
                Assert.DoesNotContain(Item.eValueType.SLOPE, Phone.Run(() => session.Page.ViewModel.Items.Select(x => x.ValueType).ToArray()));
            }
        }

        [Fact]
        public void ARowsSwitchActsOnlyWhenTurnedAndNotWhenItsCellIsRecycled()
        {
            Phone.Reset();
            // Built directly, so its rows come from cleared settings and no car is needed.
            ConfigDisplayPage page = Phone.Run(() => new ConfigDisplayPage());
            int actions = 0;
            bool toggled = Phone.Run(() =>
            {
                foreach (ListItem item in page.ViewModel.Items)
                {
                    Command action = item.OnClicked;
                    // Each command is wrapped to count its runs while still doing its work.
                    item.OnClicked = new Command(x => { actions++; action.Execute(x); });
                }
                // One cell is rebound to different rows, as a scrolling list reuses its cells.
                ViewCell cell = (ViewCell)page.FindByName<ListView>("ItemsListView").ItemTemplate.CreateContent();
                Switch toggle = ((Grid)cell.View).Children.OfType<Switch>().Single();
                cell.BindingContext = page.ViewModel.Items.Single(x => x.Caption == "Slope");
                cell.BindingContext = page.ViewModel.Items.Single(x => x.Caption == "0.0 km/h");
                // SPEED_010 is hidden by default, so turning this row on must be the only action;
                // rebinding must run none.
                toggle.IsToggled = true;
                // Scrolled away and back, the row shows what the user chose.
                cell.BindingContext = page.ViewModel.Items.Single(x => x.Caption == "Slope");
                cell.BindingContext = page.ViewModel.Items.Single(x => x.Caption == "0.0 km/h");
                return toggle.IsToggled;
            });

            Assert.Equal(1, actions);
            Assert.True(toggled);
            Assert.True(Phone.Run(() => Settings.PanelSpeed010Visible));
        }

        [Fact]
        public void AMoveSavesEveryPanelsIndexAndReordersTheReadings()
        {
            using (Session session = new Session())
            {
                ConfigDisplayPage page = OpenDisplayedData(session);
                // Slope, in place 6, is dragged to the top.
                Phone.Run(() => ((IOrderable)page.ViewModel.Items).ChangeOrdinal(6, 0));

                // Slope moves from place 6 to 0 and the rest shift down by one, so the default was
                // Speed001 0 up to Slope 6, Grade 7 and Battery 10. All eleven indexes are saved.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, Phone.Run(() => new[] { Settings.PanelSlopeIndex, Settings.PanelSpeed001Index,
                    Settings.PanelSpeed010Index, Settings.PanelSpeed100Index, Settings.PanelDistance001Index, Settings.PanelDistance010Index,
                    Settings.PanelDistance100Index, Settings.PanelGradeIndex, Settings.PanelLokSpeedIndex, Settings.PanelVoltageIndex, Settings.PanelBatteryIndex }));
                // Only visible panels are listed, so the hidden SPEED_010, SPEED_100, DISTANCE_010
                // and DISTANCE_100 drop out between these.
                Assert.Equal(new[] { Item.eValueType.SLOPE, Item.eValueType.SPEED_001, Item.eValueType.DISTANCE_001, Item.eValueType.GRADE },
                    Phone.Run(() => session.Page.ViewModel.Items.Select(x => x.ValueType).Take(4).ToArray()));
            }
        }

        [Fact]
        public void TheSortableListResolvesToTheAndroidEffect()
        {
            Phone.Reset();
            Assert.IsType<Droid.ListViewSortableEffect>(Phone.Run(() => Effect.Resolve("Soldera.ListViewSortableEffect")));
        }

        [Fact]
        public void TwoPanelsSavedAtOneIndexAreBothListed()
        {
            Phone.Reset();
            ConfigDisplayViewModel viewModel = Phone.Run(() =>
            {
                // Slope's default index is 6, so Grade now shares it.
                Settings.PanelGradeIndex = 6;
                ConfigDisplayViewModel model = new ConfigDisplayViewModel();
                model.InitItems();
                return model;
            });

            Assert.Equal(11, Phone.Run(() => viewModel.Items.Count));
            // Grade is listed first at the shared index and Slope after it, and Slope's saved
            // index becomes 7.
            Assert.Equal(new[] { "Grade", "Slope" }, Phone.Run(() => viewModel.Items.Skip(6).Take(2).Select(x => x.Caption).ToArray()));
            Assert.Equal(7, Phone.Run(() => Settings.PanelSlopeIndex));
        }
    }
}
