/*
 * Builds the reorderable list of readings for a display settings page and keeps Settings and
 * SmartMeasureCar in step with it. InitItems reads each reading's saved slot and visibility from
 * Settings, drops the items into a fixed array by slot, and copies them into Items in slot order.
 * Each item carries a command that, when its switch is toggled, writes the new visibility to
 * Settings and then calls SmartMeasureCar.ChangeVisible. Once the build is done, any change to
 * Items runs Items_CollectionChanged, which walks the whole list and passes each reading's current
 * position to SmartMeasureCar.ChangeIndex. The handler is detached during the build and reattached
 * at its end, so filling the list reports nothing.
 */
using PrinoVo.Helpers;
using PrinoVo.Models;
using System;
using Xamarin.Forms;

namespace PrinoVo.ViewModels
{
    /// <summary>
    /// Lists the readings that can be shown. Each item has a visibility toggle, and the list order
    /// is written back to the wagon model.
    /// </summary>
    public class ConfigDisplayViewModel : BaseViewModel
    {
        /// <summary>
        /// The list bound to the page, whose order is the display order. The CollectionChanged
        /// handler is attached to the instance created in the constructor, so a list assigned later
        /// through this setter would not report reorders.
        /// </summary>
        public ObservableSortableCollection<ListItem> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Sets up only the empty list and its handler; InitItems must be called afterwards to fill
        /// it.
        /// </summary>
        public ConfigDisplayViewModel()
        {
            // Looked up once here, so a language change after construction does not change the
            // title.
            Title = Translation.Translation.GetTranslation("CaptionDisplayedDatas");
            Items = new ObservableSortableCollection<ListItem>();
            // InitItems removes this handler while it fills the list and adds it back at the end,
            // so a completed build leaves exactly one subscription.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Builds the list from saved order and visibility. It is meant to be called once on an
        /// empty Items list.
        /// </summary>
        public void InitItems()
        {
            // Any exception, including the out-of-range slot noted below, is swallowed by the
            // empty catch. The reattach is the last step inside the try block, so a failed build
            // also leaves Items_CollectionChanged detached, and later reorders are then not passed
            // to SmartMeasureCar.
            try
            {
                // The handler is detached so that each Add does not trigger a full reindex. It is
                // reattached once the list is built.
                Items.CollectionChanged -= Items_CollectionChanged;

                // One slot per saved index. A saved index of 99 or more throws, and the catch
                // below ends the build with only part of the list added.
                ListItem[] itemList = new ListItem[99];

                while (itemList[Settings.PanelSpeed001Index] != null) Settings.PanelSpeed001Index++;
                // On a collision the index moves to the next free slot and the new value is saved
                // to Settings. For example, two items both saved at 2 end up at 2 and 3.
                itemList[Settings.PanelSpeed001Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextSpeed001M") : Translation.Translation.GetTranslation("TextSpeed001US"),
                    Settings.PanelSpeed001Visible ? "1" : "0",
                    new Command(x =>
                    {
                        // The parameter is cast to ToggledEventArgs, so the command must be
                        // invoked from a switch's Toggled event; any other parameter type throws
                        // InvalidCastException here.
                        Settings.PanelSpeed001Visible = ((ToggledEventArgs)x).Value;
                        // Called after every toggle without saying which reading changed; the
                        // setting above has already been written by then.
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelSpeed010Index] != null) Settings.PanelSpeed010Index++;
                // Readings are placed in this fixed order, so when two share a saved slot the
                // earlier one keeps it and this one moves up. Reordering these blocks therefore
                // changes which reading wins a tie.
                itemList[Settings.PanelSpeed010Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextSpeed010M") : Translation.Translation.GetTranslation("TextSpeed010US"),
                    Settings.PanelSpeed010Visible ? "1" : "0",
                    new Command(x =>
                    {
                        // Each command writes only its own reading's visibility setting. Copying a
                        // block without changing this property would make two switches drive the
                        // same reading.
                        Settings.PanelSpeed010Visible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelSpeed100Index] != null) Settings.PanelSpeed100Index++;
                // The caption is chosen by DistanceUnitFormat at build time, so the list keeps
                // that unit's text until it is rebuilt.
                itemList[Settings.PanelSpeed100Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextSpeed100M") : Translation.Translation.GetTranslation("TextSpeed100US"),
                    Settings.PanelSpeed100Visible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelSpeed100Visible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );

                while (itemList[Settings.PanelDistance001Index] != null) Settings.PanelDistance001Index++;
                // The distance readings follow the same slot search and unit-dependent caption as
                // the speed readings.
                itemList[Settings.PanelDistance001Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextDistance001M") : Translation.Translation.GetTranslation("TextDistance001US"),
                    Settings.PanelDistance001Visible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelDistance001Visible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelDistance010Index] != null) Settings.PanelDistance010Index++;
                itemList[Settings.PanelDistance010Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextDistance010M") : Translation.Translation.GetTranslation("TextDistance010US"),
                    Settings.PanelDistance010Visible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelDistance010Visible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelDistance100Index] != null) Settings.PanelDistance100Index++;
                itemList[Settings.PanelDistance100Index] = new ListItem(
                    Settings.DistanceUnitFormat == Item.eUnitFormat.METRIC ? Translation.Translation.GetTranslation("TextDistance100M") : Translation.Translation.GetTranslation("TextDistance100US"),
                    Settings.PanelDistance100Visible ? "1" : "0",
                    new Command(x =>
                    {
                        // The switch value is stored as given; the "1"/"0" string above is only
                        // the starting state shown by the item.
                        Settings.PanelDistance100Visible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );

                while (itemList[Settings.PanelGradeIndex] != null) Settings.PanelGradeIndex++;
                // From here on each reading has a single caption for both unit formats.
                itemList[Settings.PanelGradeIndex] = new ListItem(
                    Translation.Translation.GetTranslation("TextGrade"),
                    Settings.PanelGradeVisible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelGradeVisible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelSlopeIndex] != null) Settings.PanelSlopeIndex++;
                // Slot search and toggle command follow the same pattern as the readings above.
                itemList[Settings.PanelSlopeIndex] = new ListItem(
                    Translation.Translation.GetTranslation("TextSlope"),
                    Settings.PanelSlopeVisible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelSlopeVisible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                
                while (itemList[Settings.PanelLokSpeedIndex] != null) Settings.PanelLokSpeedIndex++;
                // A reading placed late can be pushed several slots up. For example, if slots 4
                // and 5 are already taken and this reading was saved at 4, it ends at 6 and 6 is
                // saved.
                itemList[Settings.PanelLokSpeedIndex] = new ListItem(
                    Translation.Translation.GetTranslation("TextLokSpeed"),
                    Settings.PanelLokSpeedVisible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelLokSpeedVisible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelVoltageIndex] != null) Settings.PanelVoltageIndex++;
                itemList[Settings.PanelVoltageIndex] = new ListItem(
                    Translation.Translation.GetTranslation("TextVoltage"),
                    Settings.PanelVoltageVisible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelVoltageVisible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );
                while (itemList[Settings.PanelBatteryIndex] != null) Settings.PanelBatteryIndex++;
                // The last of eleven readings, so the array holds at most eleven non-null entries
                // among its 99 slots.
                itemList[Settings.PanelBatteryIndex] = new ListItem(
                    Translation.Translation.GetTranslation("TextBattery"),
                    Settings.PanelBatteryVisible ? "1" : "0",
                    new Command(x =>
                    {
                        Settings.PanelBatteryVisible = ((ToggledEventArgs)x).Value;
                        SmartMeasureCar.ChangeVisible();
                    })
                );

                // Empty slots are skipped, so gaps close up. For example, slots 0, 2 and 5 become
                // list positions 0, 1 and 2.
                foreach (ListItem item in itemList) if (item != null) Items.Add(item);

                // Adding the handler back only after the adds means the compacted positions are
                // not reported to SmartMeasureCar until Items next changes.
                Items.CollectionChanged += Items_CollectionChanged;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Items are matched by caption text against the current translation. Captions must
        /// therefore be unique per reading. Every item's current position is reported, not only the
        /// one that moved.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every kind of change and walks the whole list, so moving one item makes one
            // ChangeIndex call for each item whose caption is recognised. Translations are fetched
            // again for each comparison, so captions built under one language stop matching after
            // a language change, and those items then get no call.
            for (int i = 0; i < Items.Count; i++)
            {
                // Both metric and US captions map to the same reading, so a change of unit setting
                // does not break the match.
                if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed001M")) ||
                    Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed001US")))
                {
                    // i is the position after the change. For example, moving the top item of
                    // eleven to the bottom gives it i = 10, and every other item's i drops by one.
                    SmartMeasureCar.ChangeIndex(Item.eValueType.SPEED_001, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed010M")) ||
                         Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed010US")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.SPEED_010, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed100M")) ||
                         Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSpeed100US")))
                {
                    // Each branch compares against both unit captions, so items built under either
                    // unit format are still recognised.
                    SmartMeasureCar.ChangeIndex(Item.eValueType.SPEED_100, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance001M")) ||
                         Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance001US")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.DISTANCE_001, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance010M")) ||
                         Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance010US")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.DISTANCE_010, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance100M")) ||
                         Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextDistance100US")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.DISTANCE_100, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextGrade")))
                {
                    // Readings from here on are matched against a single caption, as they were
                    // built with one.
                    SmartMeasureCar.ChangeIndex(Item.eValueType.GRADE, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextSlope")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.SLOPE, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextRadius")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.RADIUS, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextLokSpeed")))
                {
                    // Matching stops at the first caption that fits, so captions that were equal
                    // for two readings would send both positions to the earlier reading's type.
                    SmartMeasureCar.ChangeIndex(Item.eValueType.LOK_SPEED, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextVoltage")))
                {
                    SmartMeasureCar.ChangeIndex(Item.eValueType.VOLTAGE, i);
                }
                else if (Items[i].Caption.Equals(Translation.Translation.GetTranslation("TextBattery")))
                {
                    // A caption that matches none of these branches gets no ChangeIndex call, and
                    // the loop goes on to the next item.
                    SmartMeasureCar.ChangeIndex(Item.eValueType.BATTERY, i);
                }
            }
        }
    }
}
