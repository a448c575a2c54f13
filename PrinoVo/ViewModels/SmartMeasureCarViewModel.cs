/*
 * Keeps one car's readings list in step with its panels. The twelve panels are fixed at
 * construction. Each change of a panel's visibility or list index rebuilds the list from them,
 * keeping the visible panels only and sorting them by that index.
 */
using PrinoVo.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PrinoVo.ViewModels
{
    /// <summary>
    /// The readings of one car: its visible panels in their saved order.
    /// </summary>
    public class SmartMeasureCarViewModel : BaseViewModel
    {
        private readonly Item[] panels;

        public SmartMeasureCar SmartMeasureCar { get; }
        public ObservableCollection<Item> Items { get; } = new ObservableCollection<Item>();

        public SmartMeasureCarViewModel(SmartMeasureCar smartMeasureCar)
        {
            SmartMeasureCar = smartMeasureCar;
            // The items start metric; the saved unit format is applied here.
            SmartMeasureCar.ChangedUnitFormat();
            panels = new Item[] {
                smartMeasureCar.Speed001, smartMeasureCar.Speed010, smartMeasureCar.Speed100,
                smartMeasureCar.Distance001, smartMeasureCar.Distance010, smartMeasureCar.Distance100,
                smartMeasureCar.Grade, smartMeasureCar.Slope, smartMeasureCar.LokSpeed,
                smartMeasureCar.Voltage, smartMeasureCar.Radius, smartMeasureCar.Battery
            };
            foreach (Item panel in panels)
                panel.PropertyChanged += Panel_PropertyChanged;
            LoadItems();
        }

        private void Panel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes, such as a new value, need no rebuild, because the panel
            // raises them itself.
            if (e.PropertyName == nameof(Item.IsVisible) || e.PropertyName == nameof(Item.ListIndex))
                LoadItems();
        }

        private void LoadItems()
        {
            Items.Clear();
            // OrderBy is stable, so panels with the same ListIndex keep their order in the array.
            // If Grade and Slope both have index 3, Grade comes first.
            foreach (Item panel in panels.Where(x => x.IsVisible).OrderBy(x => x.ListIndex))
                Items.Add(panel);
        }
    }
}
