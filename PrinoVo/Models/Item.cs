/*
 * Holds one displayed measurement of a car, together with its visibility, its list position and
 * the unit system used to show it. Whenever Value or UnitFormat is assigned, SetValueString turns
 * the raw number into ValueString, choosing the scaling and suffix from the fixed ValueType.
 * IsVisible and ListIndex start from Helpers.Settings for the panel kinds that have stored
 * settings, and ListIndex writes back there. Every property change goes through SetProperty, which
 * raises PropertyChanged only when the stored value really differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrinoVo.Models
{
    public class Item : INotifyPropertyChanged
    {
        /// <summary>
        /// Both fields keep these defaults for kinds the constructor does not map to a setting
        /// (ADDRESS, FIRMWARE, TIME and the two locomotive address kinds), so such items start
        /// visible with index -1.
        /// </summary>
        private bool isVisible = true;
        private int listIndex = -1;
        private eUnitFormat _UnitFormat = eUnitFormat.METRIC;
        private eValueType _ValueType = eValueType.SPEED_001;
        private double _Value = 0;
        private string _ValueString = "";
        public bool IsVisible
        {
            get =>
                isVisible;
            set =>
                SetProperty(ref isVisible, value);
        }
        /// <summary>
        /// Persists the new index for the item's kind before storing it, so every item of the same
        /// kind in any car shares one saved position.
        /// </summary>
        public int ListIndex
        {
            get => listIndex;
            set
            {
                // The setting is written even when the value is unchanged, because this happens
                // before SetProperty compares; kinds without a case here (ADDRESS, FIRMWARE, TIME,
                // LOK_ADDRESS, LOK_ADDRESS_AUTO) keep their index only in this object.
                switch (ValueType) {
                    case eValueType.DISTANCE_001: Helpers.Settings.PanelDistance001Index = value; break;
                    case eValueType.DISTANCE_010: Helpers.Settings.PanelDistance010Index = value; break;
                    case eValueType.DISTANCE_100: Helpers.Settings.PanelDistance100Index = value; break;
                    case eValueType.GRADE: Helpers.Settings.PanelGradeIndex = value; break;
                    case eValueType.LOK_SPEED: Helpers.Settings.PanelLokSpeedIndex = value; break;
                    case eValueType.SLOPE: Helpers.Settings.PanelSlopeIndex = value; break;
                    case eValueType.RADIUS: Helpers.Settings.PanelRadiusIndex = value; break;
                    case eValueType.SPEED_001: Helpers.Settings.PanelSpeed001Index = value; break;
                    case eValueType.SPEED_010: Helpers.Settings.PanelSpeed010Index = value; break;
                    case eValueType.SPEED_100: Helpers.Settings.PanelSpeed100Index = value; break;
                    case eValueType.VOLTAGE: Helpers.Settings.PanelVoltageIndex = value; break;
                    case eValueType.BATTERY: Helpers.Settings.PanelBatteryIndex = value; break;
                }
                SetProperty(ref listIndex, value);
            }
        }
        /// <summary>
        /// Computed on every read from the translation table and never announced through
        /// PropertyChanged; the three SPEED and three DISTANCE kinds share one caption each.
        /// </summary>
        public String Header
        {
            get
            {
                switch (_ValueType)
                {
                    case eValueType.DISTANCE_001: return Translation.Translation.GetTranslation("TextDistance");
                    case eValueType.DISTANCE_010: return Translation.Translation.GetTranslation("TextDistance");
                    case eValueType.DISTANCE_100: return Translation.Translation.GetTranslation("TextDistance");
                    case eValueType.GRADE: return Translation.Translation.GetTranslation("TextGrade");
                    case eValueType.LOK_SPEED: return Translation.Translation.GetTranslation("TextLokSpeed");
                    case eValueType.SLOPE: return Translation.Translation.GetTranslation("TextSlope");
                    case eValueType.SPEED_001: return Translation.Translation.GetTranslation("TextSpeed");
                    case eValueType.SPEED_010: return Translation.Translation.GetTranslation("TextSpeed");
                    case eValueType.SPEED_100: return Translation.Translation.GetTranslation("TextSpeed");
                    case eValueType.VOLTAGE: return Translation.Translation.GetTranslation("TextVoltage");
                    case eValueType.ADDRESS: return Translation.Translation.GetTranslation("TextAddress");
                    case eValueType.LOK_ADDRESS: return Translation.Translation.GetTranslation("TextLokAddress");
                    case eValueType.LOK_ADDRESS_AUTO: return Translation.Translation.GetTranslation("TextLokAddressAuto");
                    case eValueType.FIRMWARE: return Translation.Translation.GetTranslation("TextFirmware");
                    case eValueType.TIME: return Translation.Translation.GetTranslation("TextLastConnection");
                    case eValueType.RADIUS: return Translation.Translation.GetTranslation("TextRadius");
                    case eValueType.BATTERY: return Translation.Translation.GetTranslation("TextBattery");
                }
                // Every enum member has a case above, so this is reached only for a value cast
                // outside the enum.
                return "---";
            }
        }
        public enum eUnitFormat
        {
            METRIC,
            NON_METRIC
        }
        /// <summary>
        /// Only the speed, distance and radius kinds read the format; the others format the same
        /// way in either setting.
        /// </summary>
        public eUnitFormat UnitFormat
        {
            get => _UnitFormat;
            set
            {
                SetProperty(ref _UnitFormat, value);
                // Runs even when the format did not change, so ValueString is always rebuilt after
                // an assignment.
                SetValueString();
            }
        }
        /// <summary>
        /// All arithmetic below is done in double on _Value, so there is no integer truncation or
        /// overflow until the final ToString rounding. A kind with no case (FIRMWARE) gets "---",
        /// and TIME leaves ValueString untouched.
        /// </summary>
        private void SetValueString()
        {
            double d;
            int i;
            switch (_ValueType) {
                case eValueType.SPEED_001:
                    switch (UnitFormat) {
                        case eUnitFormat.METRIC:
                            // Raw 125 gives 12.5 and "12.5 cm/s"; the same raw 125 shown as
                            // SPEED_010 gives 0.125 and "0.13 m/s".
                            d = _Value / 10;
                            ValueString = d.ToString("0.0") + " cm/s";
                            break;
                        case eUnitFormat.NON_METRIC:
                            // Raw 125 gives 125 * 393 / 10000 = 4.9125, shown as "4.9 ips".
                            d = (_Value * 393) / 10000;
                            ValueString = d.ToString("0.0") + " ips";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.SPEED_010:
                    switch (UnitFormat) {
                        case eUnitFormat.METRIC:
                            d = _Value / 1000;
                            ValueString = d.ToString("0.00") + " m/s";
                            break;
                        case eUnitFormat.NON_METRIC:
                            d = (_Value * 328) / 100000;
                            ValueString = d.ToString("0.00") + " fps";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.SPEED_100:
                    switch (_UnitFormat) {
                        case eUnitFormat.METRIC:
                            // Raw 1000 gives 1000 * 3132 / 10000 = 313.2, shown as "313.2 km/h
                            // (H0)".
                            d = (_Value * 3132) / 10000;
                            ValueString = d.ToString("0.0") + " km/h (H0)";
                            break;
                        case eUnitFormat.NON_METRIC:
                            // The metric result is further multiplied by 621 / 1000; raw 1000
                            // gives 194.4972, shown as "194.5 mph (H0)".
                            d = (_Value * 3132 * 621) / 10000000;
                            ValueString = d.ToString("0.0") + " mph (H0)";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.DISTANCE_001:
                    switch (_UnitFormat) {
                        case eUnitFormat.METRIC:
                            // The raw value is shown directly with no decimals: 250 gives "250
                            // cm", and a non-integer value is rounded by the "0" format.
                            d = _Value / 1;
                            ValueString = d.ToString("0") + " cm";
                            break;
                        case eUnitFormat.NON_METRIC:
                            // Raw 250 gives 98.25, shown as "98.3 in".
                            d = (_Value * 393) / 1000;
                            ValueString = d.ToString("0.0") + " in";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.DISTANCE_010:
                    switch (_UnitFormat) {
                        case eUnitFormat.METRIC:
                            // Raw 250 gives "2.50 m", and the feet branch gives 250 * 328 / 10000
                            // = 8.2, shown as "8.20 ft".
                            d = _Value / 100;
                            ValueString = d.ToString("0.00") + " m";
                            break;
                        case eUnitFormat.NON_METRIC:
                            d = (_Value * 328) / 10000;
                            ValueString = d.ToString("0.00") + " ft";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.DISTANCE_100:
                    switch (_UnitFormat) {
                        case eUnitFormat.METRIC:
                            // Raw 250 gives 0.2175, shown as "0.22 km (H0)"; the miles branch
                            // below gives 0.1350675, shown as "0.14 mil (H0)".
                            d = (_Value * 87) / 100000;
                            ValueString = d.ToString("0.00") + " km (H0)";
                            break;
                        case eUnitFormat.NON_METRIC:
                            d = (_Value * 87 * 621) / 100000000;
                            ValueString = d.ToString("0.00") + " mil (H0)";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                case eValueType.SLOPE:
                    // Negative raw values stay negative: -35 gives "-3.5%".
                    d = _Value / 10;
                    ValueString = d.ToString("0.0") + "%";
                    break;
                case eValueType.GRADE:
                    d = _Value / 10;
                    ValueString = d.ToString("0.0") + "%";
                    break;
                case eValueType.LOK_SPEED:
                    ValueString = _Value.ToString("0");
                    break;
                case eValueType.VOLTAGE:
                    // Raw 145 gives "14.5 V".
                    d = _Value / 10;
                    ValueString = d.ToString("0.0") + " V";
                    break;
                case eValueType.LOK_ADDRESS:
                    ValueString = _Value.ToString("0");
                    break;
                case eValueType.LOK_ADDRESS_AUTO:
                    ValueString = _Value.ToString("0");
                    break;
                case eValueType.ADDRESS:
                    ValueString = _Value.ToString("0");
                    break;
                // Uses the same scaling and suffixes as DISTANCE_001.
                case eValueType.RADIUS:
                    switch (_UnitFormat) {
                        case eUnitFormat.METRIC:
                            d = _Value / 1;
                            ValueString = d.ToString("0") + " cm";
                            break;
                        case eUnitFormat.NON_METRIC:
                            d = (_Value * 393) / 1000;
                            ValueString = d.ToString("0.0") + " in";
                            break;
                        default:
                            ValueString = "---";
                            break;
                    }
                    break;
                // The raw value is divided by 1000 and mapped linearly so that 0.9 gives 0 and 3.4
                // gives 100; 2400 gives (2.4 - 0.9) * 40 = 60 and "60 %". Above 3.4 is clamped to
                // 100 and below 0.9 to 5, and the int cast truncates the fraction.
                case eValueType.BATTERY:
                    d = _Value / 1000;
                    i = 0;
                    if (d > 3.4)
                        i = 100;
                    else if (d < 0.9)
                        i = 5;
                    else
                        i = (int)((d - 0.9) * 40);
                    ValueString = i.ToString("0") + " %";
                    break;
                // Leaves ValueString as it is, because the owner writes the time text into
                // ValueString directly instead of going through Value.
                case eValueType.TIME:
                    break;
                default:
                    ValueString = "---";
                    break;
            }
        }
        public String ValueString
        {
            get => _ValueString;
            set => SetProperty(ref _ValueString, value);
        }
        /// <summary>
        /// The string is rebuilt after every assignment, even when SetProperty reports no change.
        /// </summary>
        public double Value
        {
            get => _Value;
            set
            {
                SetProperty(ref _Value, value);
                SetValueString();
            }
        }
        public enum eValueType
        {
            ADDRESS,
            SPEED_001,
            SPEED_010,
            SPEED_100,
            DISTANCE_001,
            DISTANCE_010,
            DISTANCE_100,
            SLOPE,
            GRADE,
            LOK_SPEED,
            LOK_ADDRESS,
            LOK_ADDRESS_AUTO,
            VOLTAGE,
            FIRMWARE,
            TIME,
            RADIUS,
            BATTERY
        }
        /// <summary>
        /// Read-only and fixed by the constructor, so an item never changes kind.
        /// </summary>
        public eValueType ValueType
        {
            get => _ValueType;
        }
        /// <summary>
        /// Sets the kind first, because the setting lookups below and SetValueString both depend on
        /// it. The fields are assigned directly, so no change notification and no settings
        /// write-back happens during construction.
        /// </summary>
        public Item(eValueType type)
        {
            _ValueType = type;
            switch (type) {
                case eValueType.DISTANCE_001: isVisible = Helpers.Settings.PanelDistance001Visible; listIndex = Helpers.Settings.PanelDistance001Index; break;
                case eValueType.DISTANCE_010: isVisible = Helpers.Settings.PanelDistance010Visible; listIndex = Helpers.Settings.PanelDistance010Index; break;
                case eValueType.DISTANCE_100: isVisible = Helpers.Settings.PanelDistance100Visible; listIndex = Helpers.Settings.PanelDistance100Index; break;
                case eValueType.GRADE: isVisible = Helpers.Settings.PanelGradeVisible; listIndex = Helpers.Settings.PanelGradeIndex; break;
                case eValueType.LOK_SPEED: isVisible = Helpers.Settings.PanelLokSpeedVisible; listIndex = Helpers.Settings.PanelLokSpeedIndex; break;
                case eValueType.SLOPE: isVisible = Helpers.Settings.PanelSlopeVisible; listIndex = Helpers.Settings.PanelSlopeIndex; break;
                case eValueType.RADIUS: isVisible = Helpers.Settings.PanelRadiusVisible; listIndex = Helpers.Settings.PanelRadiusIndex; break;
                case eValueType.SPEED_001: isVisible = Helpers.Settings.PanelSpeed001Visible; listIndex = Helpers.Settings.PanelSpeed001Index; break;
                case eValueType.SPEED_010: isVisible = Helpers.Settings.PanelSpeed010Visible; listIndex = Helpers.Settings.PanelSpeed010Index; break;
                case eValueType.SPEED_100: isVisible = Helpers.Settings.PanelSpeed100Visible; listIndex = Helpers.Settings.PanelSpeed100Index; break;
                case eValueType.VOLTAGE: isVisible = Helpers.Settings.PanelVoltageVisible; listIndex = Helpers.Settings.PanelVoltageIndex; break;
                case eValueType.BATTERY: isVisible = Helpers.Settings.PanelBatteryVisible; listIndex = Helpers.Settings.PanelBatteryIndex; break;
            }
            // _Value is already 0, so SetProperty does nothing, but the setter still calls
            // SetValueString; this fills ValueString from the start, for example "0.0 cm/s" for
            // SPEED_001 or "---" for FIRMWARE.
            Value = 0;
        }
        /// <summary>
        /// Returns the default type name, not the formatted value.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns true only when the value differed and was stored. propertyName defaults to the
        /// calling property's name through CallerMemberName.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Identical values: no need to notify!
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            // We have a new value: store it and notify about it!
            backingStore = value;
            // The optional callback runs after the new value is stored but before listeners are
            // notified.
            if (onChanged != null)
                onChanged();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
