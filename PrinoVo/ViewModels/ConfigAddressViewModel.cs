/*
 * Edits either the DCC car address or the Lok address of a SmartMeasureCar, whichever is chosen at
 * construction. The constructor loads the current value into Address, which normalises any input
 * to a digit string from 0 to 9999. SaveAdress then sends that value to the car and writes it back
 * to the model; on the Lok path it also sets LokAddressAuto to 0.
 */
using PrinoVo.Models;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace PrinoVo.ViewModels
{
    public class ConfigAddressViewModel : BaseViewModel
    {
        private eConfigAddressType configAddressType;
        private string address = string.Empty;

        public SmartMeasureCar SmartMeasureCar { get; set; }

        public string Address
        {
            get => address;

            set
            {
                // Strips non-digits and parses what is left. Null input, text with no digits, or
                // too many digits to fit an int leaves 0. For example, "12a34" becomes 1234, and
                // "12345" is clamped to 9999.
                int value_int = 0;
                try
                {
                    value_int = int.Parse(Regex.Replace(value, "[^0-9]", ""));
                }
                catch (Exception)
                {
                }
                if (value_int < 0)
                {
                    value_int = 0;
                }
                if (value_int > 9999)
                {
                    value_int = 9999;
                }
                SetProperty(ref address, value_int.ToString("0"));
            }
        }

        public enum eConfigAddressType
        {
            CAR,
            LOK
        };

        public ConfigAddressViewModel(SmartMeasureCar smartMeasureCar, eConfigAddressType configAddressType)
        {
            this.configAddressType = configAddressType;
            this.SmartMeasureCar = smartMeasureCar;
            if (this.configAddressType == eConfigAddressType.CAR)
            {
                Title = Translation.Translation.GetTranslation("CaptionSettingsDccAddress");
                Address = SmartMeasureCar.Address.Value.ToString("0");
            }
            else
            {
                Title = Translation.Translation.GetTranslation("CaptionSettingsLokAddress");
                Address = SmartMeasureCar.LokAddress.Value.ToString("0");
            }
        }

        public bool IsCarAddress => configAddressType == eConfigAddressType.CAR;
        public bool IsLokAddress => configAddressType == eConfigAddressType.LOK;

        /// <summary>
        /// Does nothing when Address is empty. Otherwise it sends the value to the device before
        /// updating the local model, and the Lok send passes 0 as its second argument.
        /// </summary>
        public void SaveAdress()
        {
            if (!Address.Equals(string.Empty))
            {
                if (this.configAddressType == eConfigAddressType.CAR)
                {
                    SmartMeasureCar.SendDCCAddress( (UInt32)int.Parse(Address.Trim()) );
                    SmartMeasureCar.Address.Value = int.Parse(Address.Trim());
                }
                else
                {
                    SmartMeasureCar.SendLokAddress((UInt32)int.Parse(Address.Trim()), 0);
                    SmartMeasureCar.LokAddress.Value = int.Parse(Address.Trim());
                    SmartMeasureCar.LokAddressAuto.Value = 0;
                }
            }
        }
    }
}
