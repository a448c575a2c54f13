/*
 * Stores user preferences through the cross-platform settings plugin as static properties that
 * read and write the device store on every access, with nothing cached in the class. Besides a
 * general string and the distance unit format, it keeps a visibility flag and an integer position
 * for each of twelve display panels. Each getter falls back to a hard-coded default when its key
 * has never been written. Keys are plain string literals, so renaming one makes the getter return
 * the default and leaves the earlier saved value unread.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using PrinoVo.Models;
using static PrinoVo.Models.Item;

namespace PrinoVo.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        #region Setting Constants

        /// <summary>
        /// Key and fallback for GeneralSettings; the getter returns SettingsDefault until a value
        /// has been stored.
        /// </summary>
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        #endregion Setting Constants
        
        /// <summary>
        /// Resolves the plugin's current platform implementation on each call instead of keeping it
        /// in a field, so every property goes through it.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
            set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
        }

        /// <summary>
        /// The enum is stored as its int value. An unset key reads back as 0 cast to eUnitFormat,
        /// and a stored int with no matching member still casts without error.
        /// </summary>
        public static eUnitFormat DistanceUnitFormat
        {
            get { return (eUnitFormat)AppSettings.GetValueOrDefault("distance_format", 0); }
            set { AppSettings.AddOrUpdateValue("distance_format", (int)value); }
        }

        /// <summary>
        /// Seven panels are visible by default (speed 001, distance 001, grade, slope, lok speed,
        /// voltage, battery) and five are hidden (speed and distance 010 and 100, radius).
        /// </summary>
        public static bool PanelSpeed001Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_speed_001", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_speed_001", value); }
        }

        /// <summary>
        /// Only the 001 speed panel defaults to visible; this one and the 100 variant start hidden.
        /// </summary>
        public static bool PanelSpeed010Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_speed_010", false); }
            set { AppSettings.AddOrUpdateValue("panel_visible_speed_010", value); }
        }

        public static bool PanelSpeed100Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_speed_100", false); }
            set { AppSettings.AddOrUpdateValue("panel_visible_speed_100", value); }
        }

        public static bool PanelDistance001Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_distance_001", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_distance_001", value); }
        }

        public static bool PanelDistance010Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_distance_010", false); }
            set { AppSettings.AddOrUpdateValue("panel_visible_distance_010", value); }
        }

        public static bool PanelDistance100Visible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_distance_100", false); }
            set { AppSettings.AddOrUpdateValue("panel_visible_distance_100", value); }
        }

        public static bool PanelGradeVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_grade", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_grade", value); }
        }

        public static bool PanelSlopeVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_slope", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_slope", value); }
        }

        public static bool PanelLokSpeedVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_lok_speed", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_lok_speed", value); }
        }

        public static bool PanelVoltageVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_voltage", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_voltage", value); }
        }

        /// <summary>
        /// Radius is the only non-speed, non-distance panel that starts hidden.
        /// </summary>
        public static bool PanelRadiusVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_radius", false); }
            set { AppSettings.AddOrUpdateValue("panel_visible_radius", value); }
        }

        public static bool PanelBatteryVisible
        {
            get { return AppSettings.GetValueOrDefault("panel_visible_battery", true); }
            set { AppSettings.AddOrUpdateValue("panel_visible_battery", value); }
        }

        /// <summary>
        /// The index defaults give the twelve panels the distinct positions 0 to 11. The setters do
        /// not check for collisions, so swapping two panels means writing both indices, and writing
        /// only one leaves two panels sharing a position.
        /// </summary>
        public static int PanelSpeed001Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_speed_001", 0); }
            set { AppSettings.AddOrUpdateValue("panel_index_speed_001", value); }
        }

        public static int PanelSpeed010Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_speed_010", 1); }
            set { AppSettings.AddOrUpdateValue("panel_index_speed_010", value); }
        }

        public static int PanelSpeed100Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_speed_100", 2); }
            set { AppSettings.AddOrUpdateValue("panel_index_speed_100", value); }
        }

        public static int PanelDistance001Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_distance_001", 3); }
            set { AppSettings.AddOrUpdateValue("panel_index_distance_001", value); }
        }

        public static int PanelDistance010Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_distance_010", 4); }
            set { AppSettings.AddOrUpdateValue("panel_index_distance_010", value); }
        }

        public static int PanelDistance100Index
        {
            get { return AppSettings.GetValueOrDefault("panel_index_distance_100", 5); }
            set { AppSettings.AddOrUpdateValue("panel_index_distance_100", value); }
        }

        /// <summary>
        /// Grade defaults to 7 while slope defaults to 6, so slope is placed first even though
        /// grade's property is declared first.
        /// </summary>
        public static int PanelGradeIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_grade", 7); }
            set { AppSettings.AddOrUpdateValue("panel_index_grade", value); }
        }

        public static int PanelSlopeIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_slope", 6); }
            set { AppSettings.AddOrUpdateValue("panel_index_slope", value); }
        }

        /// <summary>
        /// Lok speed and voltage take positions 8 and 9, right after grade.
        /// </summary>
        public static int PanelLokSpeedIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_lok_speed", 8); }
            set { AppSettings.AddOrUpdateValue("panel_index_lok_speed", value); }
        }

        public static int PanelVoltageIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_voltage", 9); }
            set { AppSettings.AddOrUpdateValue("panel_index_voltage", value); }
        }

        /// <summary>
        /// Radius defaults to 11, the last position, after battery at 10.
        /// </summary>
        public static int PanelRadiusIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_radius", 11); }
            set { AppSettings.AddOrUpdateValue("panel_index_radius", value); }
        }

        public static int PanelBatteryIndex
        {
            get { return AppSettings.GetValueOrDefault("panel_index_battery", 10); }
            set { AppSettings.AddOrUpdateValue("panel_index_battery", value); }
        }
    }
}
