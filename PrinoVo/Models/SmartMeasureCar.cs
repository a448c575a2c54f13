/*
 * Tracks every measuring car heard on the network in a static registry keyed by the car's IP
 * address text, and turns its UDP packets into values on one Item per measurement. Receive splits
 * each packet into socket id and type, acknowledges sensor packets by sequence, feeds each sensor
 * record through Set_SensorData's rolling averages into the Items, and stores the configuration
 * reply. Commands are built from the last socket id seen and sent through the shared UdpTransfer;
 * pending commands are resent on every sensor packet until a reply or reading clears their flag. A
 * five-second watchdog timer, restarted by each packet, removes the car from the registry and
 * raises ConnectionLost after about three silent ticks. Static helpers push visibility, list index
 * and unit settings to every registered car.
 */
using PrinoVo.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using static PrinoVo.Models.Item;

namespace PrinoVo.Models
{
    public class SmartMeasureCar
    {
        /// <summary>
        /// Shared by all instances; a car adds itself at the end of its constructor and is removed
        /// only in OnConnectionLost.
        /// </summary>
        static Dictionary<string, SmartMeasureCar> smartMeasureCars = new Dictionary<string, SmartMeasureCar>();

        private IPAddress ipAddress;
        private Item speed001;
        private Item speed010;
        private Item speed100;
        private Item distance001;
        private Item distance010;
        private Item distance100;
        private Item grade;
        private Item slope;
        private Item address;
        private Item lokSpeed;
        private Item lokAddress;
        private Item lokAddressAuto;
        private Item voltage;
        private Item firmware;
        private Item time;
        private Item radius;
        private Item battery;
        private bool isConfigRead = false;

        private DateTime lastSeen = DateTime.Now;

        UdpTransfer udpTransfer;
        /// <summary>
        /// Returns null when no car is registered, otherwise whichever car the dictionary
        /// enumerates first.
        /// </summary>
        public static SmartMeasureCar GetInstance()
        {
            if (smartMeasureCars.Count == 0)
                return null;
            else
            {
                Dictionary<string, SmartMeasureCar>.Enumerator enumerator = smartMeasureCars.GetEnumerator();
                enumerator.MoveNext();
                return enumerator.Current.Value;
            }
        }
        public static int  Total() {
            return smartMeasureCars.Count;
        }
        /// <summary>
        /// Stop only arms the watchdog, so a car is removed on its next timer tick rather than
        /// immediately.
        /// </summary>
        public static void StopAll()
        {
            foreach (SmartMeasureCar car in smartMeasureCars.Values) {
                car.Stop();
            }
        }
        /// <summary>
        /// Reuses the registered car for this address and switches it to the given transport, which
        /// also restarts its acknowledgement sequence. Otherwise a new car is built, which
        /// registers itself and throws if the address belongs to this device.
        /// </summary>
        public static SmartMeasureCar GetInstance(UdpTransfer udpTransfer, IPAddress ipAddress)
        {
            if(smartMeasureCars.ContainsKey(ipAddress.ToString())) {
                SmartMeasureCar car = smartMeasureCars[ipAddress.ToString()];
                if (car.UdpTransfer != udpTransfer) {
                    car.UdpTransfer = udpTransfer;
                }
                return car;
            } else
                return new SmartMeasureCar(udpTransfer, ipAddress);
        }
        /// <summary>
        /// A running watchdog timer increments 10 to 11 on its next tick, which is above 2, so the
        /// car is dropped and ConnectionLost is raised. If no timer is running, or a packet arrives
        /// first and resets the counter, nothing happens.
        /// </summary>
        public void Stop() {
            watchdogChecker = 10;
        }
        public Item Address
        {
            get => address;
            set => address = value;
        }
        public Item Firmware
        {
            get => firmware;
            set => firmware = value;
        }
        public Item Speed001
        {
            get => speed001;
            set => speed001 = value;
        }
        public Item Speed010
        {
            get => speed010;
            set => speed010 = value;
        }
        public Item Speed100
        {
            get => speed100;
            set => speed100 = value;
        }
        public Item Distance001
        {
            get => distance001;
            set => distance001 = value;
        }
        public Item Distance010
        {
            get => distance010;
            set => distance010 = value;
        }
        public Item Distance100
        {
            get => distance100;
            set => distance100 = value;
        }
        public Item Grade
        {
            get => grade;
            set => grade = value;
        }
        public Item Slope
        {
            get => slope;
            set => slope = value;
        }
        public Item LokSpeed
        {
            get => lokSpeed;
            set => lokSpeed = value;
        }
        public Item LokAddress
        {
            get => lokAddress;
            set => lokAddress = value;
        }
        public Item LokAddressAuto
        {
            get => lokAddressAuto;
            set => lokAddressAuto = value;
        }
        public Item Voltage
        {
            get => voltage;
            set => voltage = value;
        }
        public Item Time
        {
            get => time;
            set => time = value;
        }
        public Item Radius
        {
            get => radius;
            set => radius = value;
        }
        public Item Battery
        {
            get => battery;
            set => battery = value;
        }

        /// <summary>
        /// Clearing ackSequence makes the next sensor packet adopt its own sequence number instead
        /// of being compared with a position from the old transport.
        /// </summary>
        public UdpTransfer UdpTransfer
        {
            get => udpTransfer;
            set
            {
                udpTransfer = value;
                ackSequence = -1;
            }
        }
        /// <summary>
        /// Rejects any address that matches an IPv4 unicast address of a Wi-Fi or Ethernet
        /// interface on this device. The exception is thrown before any field is set or the car is
        /// registered.
        /// </summary>
        public SmartMeasureCar(UdpTransfer udpTransfer, IPAddress ipAddress)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()) {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses) {
                        if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
                            if (address.Address.Equals(ipAddress))
                                throw new Exception("Is Localhost");
                        }
                    }
                }
            }
            // Assigned through the property so that ackSequence is reset in the same way as on a
            // later transport switch.
            UdpTransfer = udpTransfer;
            this.ipAddress = ipAddress;
            Address = new Item(eValueType.ADDRESS);
            Firmware = new Item(eValueType.FIRMWARE);
            Speed001 = new Item(eValueType.SPEED_001);
            Speed010 = new Item(eValueType.SPEED_010);
            Speed100 = new Item(eValueType.SPEED_100);
            Distance001 = new Item(eValueType.DISTANCE_001);
            Distance010 = new Item(eValueType.DISTANCE_010);
            Distance100 = new Item(eValueType.DISTANCE_100);
            Grade = new Item(eValueType.GRADE);
            Slope = new Item(eValueType.SLOPE);
            LokSpeed = new Item(eValueType.LOK_SPEED);
            LokAddress = new Item(eValueType.LOK_ADDRESS);
            LokAddressAuto = new Item(eValueType.LOK_ADDRESS_AUTO);
            Voltage = new Item(eValueType.VOLTAGE);
            Time = new Item(eValueType.TIME);
            Radius = new Item(eValueType.RADIUS);
            Battery = new Item(eValueType.BATTERY);
            // Dictionary.Add throws if the key already exists, so new cars should be created
            // through GetInstance, which checks the registry first.
            smartMeasureCars.Add(ipAddress.ToString(), this);
        }
        /// <summary>
        /// Both start true so that no reset or calibration command is sent until one is requested
        /// through SendResetDistance or SendCalibration.
        /// </summary>
        bool isDistanceReset = true;
        bool isCalibration = true;

        public IPAddress IpAddress
        {
            get => ipAddress;
        }
        public event EventHandler<EventArgs> ConnectionLost;
        //WatchDog
        int watchdogChecker = 0;
        bool watchdogIsInit = false;
        /// <summary>
        /// Called on every received packet. Only one timer per car runs at a time, guarded by
        /// watchdogIsInit.
        /// </summary>
        void ResetWatchDog() {
            watchdogChecker = 0;
            if (!watchdogIsInit) {
                watchdogIsInit = true;
                // Each five-second tick increments the counter; Receive sets it back to 0, so the
                // counter reaches 3 only after about 15 seconds without a packet.
                Device.StartTimer(new TimeSpan(0, 0, 5), () => {
                    watchdogChecker++;
                    // Clearing the flag lets a later packet start a new timer after the loss has
                    // been reported.
                    if (watchdogChecker > 2) {
                        OnConnectionLost(new EventArgs());
                        watchdogIsInit = false;
                    }
                    // Returning false ends Device.StartTimer's repetition on the same tick that
                    // reported the loss.
                    return watchdogChecker < 3;
                });
            }
        }
        void OnConnectionLost(EventArgs e)
        {
            // The car is unregistered before handlers run, so inside a handler Total and
            // GetInstance no longer see it, and a later packet from the same address produces a
            // new car.
            smartMeasureCars.Remove(ipAddress.ToString());
            ConnectionLost?.Invoke(this, e);
        }
        /// <summary>
        /// Any non-empty packet, whatever its type, refreshes the watchdog and the last-seen time
        /// text. The high nibble of the first byte is the socket id echoed in every command and
        /// acknowledgement, and the low nibble is the packet type; 0x31 gives socket 3 and type 1.
        /// </summary>
        public void Receive(Byte[] array)
        {
            if (array == null || array.Length < 1)
                return;
            ResetWatchDog();
            lastSeen = DateTime.Now;
            Time.ValueString = lastSeen.ToLongTimeString();
            MW_SocketID = (byte)(array[0] >> 4);
            byte packetType = (byte)(array[0] & 0xF);
            switch (packetType) {
                //Sensor Data
                case 1:
                    {
                        if (array.Length < 5)
                            break;
                        // Both header fields are little-endian 16-bit values: bytes 0x10, 0x02
                        // give sequence 0x0210 = 528.
                        uint sequence = (uint)array[1] | ((uint)array[2] << 8);
                        uint length = (uint)array[3] | ((uint)array[4] << 8);
                        if(ackSequence == -1) {
                            ackSequence = sequence;
                        }
                        // Records are read only when the sequence equals the expected position;
                        // otherwise they are skipped, but the acknowledgement below still carries
                        // the expected sequence, not the one received.
                        if (ackSequence == sequence) {

                            int index = 5;
                            // Records are 22 bytes apart and 17 of their bytes are read; parsing
                            // stops when index reaches length or a full record no longer fits.
                            // With length 49 and a 49-byte array, records are read at 5 and 27,
                            // then index 49 ends the loop.
                            while (length > index && index + 16 < array.Length) {
                                uint __speed = (uint)(array[index + 0] | (array[index + 1] << 8));
                                ulong __distance = (uint)(array[index + 2] | (array[index + 3] << 8) | (array[index + 4] << 16) | (array[index + 5] << 24));
                                // The low byte is OR-ed with a sign-extended high byte to form a
                                // signed 16-bit value: bytes 0x10, 0xFF give -240.
                                int __slopeX = array[index + 6] | ((sbyte)array[index + 7] << 8);
                                int __slopeY = array[index + 8] | ((sbyte)array[index + 9] << 8);
                                int __slopeZ = array[index + 10] | ((sbyte)array[index + 11] << 8);
                                sbyte __lokSpeed = (sbyte)(array[index + 12]);
                                uint __railVoltage = (uint)(array[index + 13] | ((sbyte)array[index + 14] << 8));
                                uint __battery = (uint)(array[index + 15] | (array[index + 16] << 8));
                                index += 22;
                                Set_SensorData(__speed, __distance, __slopeX, __slopeY, __slopeZ, __lokSpeed, __railVoltage, __battery);
                                // A zero distance in any record confirms the reset, which stops
                                // SendResetDistance from being repeated.
                                if (__distance == 0)
                                    isDistanceReset = true;
                            }
                            // The expected position advances by the header length and wraps at 16
                            // bits: 65530 + 49 gives 43.
                            ackSequence = (ackSequence + length) & 0xFFFF;
                        }
                        UdpTransfer.SendAck(IpAddress, MW_SocketID, (uint)ackSequence);

                        // Each pending request is resent on every sensor packet until its flag is
                        // set again, by the configuration reply or, for the distance reset, by a
                        // zero distance.
                        if (!isConfigRead)
                            SendReadConfig();
                        if (!isDistanceReset)
                            SendResetDistance();
                        if (!isCalibration)
                            SendCalibration();
                    }
                    break;
                //Servisinformation
                case 2:
                    {
                        // Type 2 carries a channel byte and a function byte; only channel 0x60,
                        // the configuration reply, is handled, and only when all 77 bytes it reads
                        // are present.
                        if (array.Length < 3)
                            break;
                        int ChannelID = array[1];
                        int FunctionID = array[2];
                        byte major, minor, patch;
                        switch (ChannelID) {
                            case 0x60:
                                {
                                    if (array.Length < 77)
                                        break;
                                    major = array[3];
                                    minor = array[4];
                                    patch = array[5];
                                    byte preType = array[70];
                                    byte postType = array[71];
                                    // Addresses in this reply are little-endian, whereas
                                    // SendDCCAddress and SendLokAddress send the high byte first.
                                    Address.Value = array[72] | (array[73] << 8);
                                    LokAddress.Value = array[74] | (array[75] << 8);
                                    LokAddressAuto.Value = array[76];
                                    Firmware.ValueString = major.ToString("0") + "." + minor.ToString("0") + "." + patch.ToString("0");
                                    // The reply settles all three pending requests at once,
                                    // including a calibration or a distance reset that was still
                                    // waiting.
                                    isConfigRead = true;
                                    isDistanceReset = true;
                                    isCalibration = true;
                                } break;
                        }

                    } break;
            }
        }

        /// <summary>
        /// Each car keeps its own averaging ring position, like its own buffers.
        /// </summary>
        private byte bufferIndex = 0;

        /// <summary>
        /// Commands are type 2 packets made of the socket id from the last received packet, a
        /// channel byte, a payload length byte and the payload. Clearing both flags makes every
        /// following sensor packet resend the calibration and a configuration read until the
        /// configuration reply arrives.
        /// </summary>
        public void SendCalibration() {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x30, 0x0 });
            isConfigRead = false;
            isCalibration = false;
        }
        /// <summary>
        /// Resent on each sensor packet until a record reports distance 0 or the configuration
        /// reply arrives.
        /// </summary>
        public void SendResetDistance()
        {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x20, 0x0 });
            isDistanceReset = false;
        }
        /// <summary>
        /// The screen commands carry one payload byte, 0x80 for previous and 0x81 for next, and
        /// leave no flag pending.
        /// </summary>
        public void SendScreenPrevious()
        {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x40, 0x1, 0x80 });
        }
        public void SendScreenNext()
        {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x40, 0x1, 0x81 });
        }
        /// <summary>
        /// Only the low 16 bits are sent, high byte first: 300 becomes 0x01, 0x2C. Clearing
        /// isConfigRead makes the next sensor packet request the configuration again, so the
        /// displayed address is refreshed from the car.
        /// </summary>
        public void SendDCCAddress(uint Address) {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x61, 0x2,  (byte)(Address >> 8), (byte)(Address & 0xFF) });
            isConfigRead = false;
        }
        public void SendLokAddress(uint Address, byte Auto)
        {
            // The payload is the 16-bit address high byte first followed by the Auto byte, so
            // three payload bytes as the length byte states.
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x62, 0x3,  (byte)(Address >> 8), (byte)(Address & 0xFF), Auto });
            isConfigRead = false;
        }
        /// <summary>
        /// The flag stays false until the 0x60 reply sets it, so this request is repeated on every
        /// sensor packet until then.
        /// </summary>
        public void SendReadConfig()
        {
            udpTransfer.SendCommand(IpAddress, new byte[] { (byte)((MW_SocketID << 4) | 0x2), 0x60, 0x1, 0x0 });
            isConfigRead = false;
        }

        /// <summary>
        /// Rings of 16 slots, indexed by bufferIndex &amp; 0xF; the averages in Set_SensorData use
        /// only the newest 8 slots.
        /// </summary>
        uint[] speedBuffer = new uint[16];
        ulong[] distanceBuffer = new ulong[16];
        int[] slopeXBuffer = new int[16];
        int[] slopeYBuffer = new int[16];
        uint[] railVoltageBuffer = new uint[16];
        int[] slopeZBuffer = new int[16];

        /// <summary>
        /// -1 means no position yet; otherwise it holds the next expected 16-bit sequence.
        /// </summary>
        long ackSequence = -1;
        /// <summary>
        /// Stores the sample in the current ring slot, averages the newest 8 slots, derives a curve
        /// radius, advances the ring and assigns every Item, each of which rebuilds its own text.
        /// </summary>
        public void Set_SensorData(uint speed, UInt64 distance, int slopeX, int slopeY, int slopeZ, sbyte lokSpeed, uint railVoltage, uint battery)
        {
            speedBuffer[bufferIndex & 0xF] = speed;
            slopeXBuffer[bufferIndex & 0xF] = slopeX;
            slopeYBuffer[bufferIndex & 0xF] = slopeY;
            slopeZBuffer[bufferIndex & 0xF] = slopeZ;
            railVoltageBuffer[bufferIndex & 0xF] = railVoltage;
            UInt64 speed_e = 0;
            Int64 slopeX_e = 0;
            Int64 slopeY_e = 0;
            Int64 slopeZ_e = 0;
            UInt64 railVoltage_e = 0;

            // (bufferIndex - i) is an int and may be negative, but & 0xf wraps it into the ring:
            // -1 & 0xf is 15. The sums use 64-bit types, so eight 32-bit values cannot overflow.
            for (byte i = 0; i < 8; i++) {
                speed_e += speedBuffer[(bufferIndex - i) & 0xf];
                slopeX_e += slopeXBuffer[(bufferIndex - i) & 0xf];
                slopeY_e += slopeYBuffer[(bufferIndex - i) & 0xf];
                slopeZ_e += slopeZBuffer[(bufferIndex - i) & 0xf];
                railVoltage_e += railVoltageBuffer[(bufferIndex - i) & 0xf];
            }
            // Integer division truncates. Slots never written are still 0, so right after the car
            // is created the averages ramp up: a first speed of 800 shows as 100.
            speed_e /= 8;
            slopeX_e /= 8;
            slopeY_e /= 8;
            slopeZ_e /= 8;
            railVoltage_e /= 8;

            // A stopped car shows zero speed at once instead of waiting for the average to decay.
            if (speed == 0)
                speed_e = 0;

            // The averaged slopeZ is scaled by 245 / 32768, converted from degrees to radians, and
            // the current raw speed is divided by it. slopeZ_e 8000 with speed 500 gives about
            // 1.044 and a radius of about 479. Zero speed or zero slopeZ gives 0 or infinity here
            // through double division instead of an exception.
            double radius = Math.Abs(1 / ((slopeZ_e * 245d * Math.PI / 180d / 32768d) / (speed)));
            // Results above 1000, including infinity, are shown as 0; slopeZ_e 1000 at speed 500
            // gives about 3832 and therefore 0.
            if (radius > 1000) radius = 0;

            // bufferIndex is a byte and wraps at 256, a multiple of 16, so the ring sequence
            // continues without a jump.
            bufferIndex++;
            // All three speed items get the same average and differ only in their scaling, and the
            // three distance items below get the unaveraged distance.
            Speed001.Value = speed_e;
            Speed010.Value = speed_e;
            Speed100.Value = speed_e;

            Distance001.Value = distance;
            Distance010.Value = distance;
            Distance100.Value = distance;

            Grade.Value = slopeX_e;
            Slope.Value = slopeY_e;
            // Only the magnitude of the signed locomotive speed is shown.
            LokSpeed.Value = Math.Abs(lokSpeed);
            Voltage.Value = railVoltage_e;
            Radius.Value = radius;
            Battery.Value = battery;
        }
        /// <summary>
        /// Applies the stored visibility settings to every registered car; the address, firmware
        /// and time items are left unchanged.
        /// </summary>
        static public void ChangeVisible()
        {
            foreach (SmartMeasureCar car in smartMeasureCars.Values) {
                car.Speed001.IsVisible = Helpers.Settings.PanelSpeed001Visible;
                car.Speed010.IsVisible = Helpers.Settings.PanelSpeed010Visible;
                car.Speed100.IsVisible = Helpers.Settings.PanelSpeed100Visible;
                car.Distance001.IsVisible = Helpers.Settings.PanelDistance001Visible;
                car.Distance010.IsVisible = Helpers.Settings.PanelDistance010Visible;
                car.Distance100.IsVisible = Helpers.Settings.PanelDistance100Visible;
                car.Grade.IsVisible = Helpers.Settings.PanelGradeVisible;
                car.Slope.IsVisible = Helpers.Settings.PanelSlopeVisible;
                car.LokSpeed.IsVisible = Helpers.Settings.PanelLokSpeedVisible;
                car.Voltage.IsVisible = Helpers.Settings.PanelVoltageVisible;
                car.Battery.IsVisible = Helpers.Settings.PanelBatteryVisible;
                car.Radius.IsVisible = Helpers.Settings.PanelRadiusVisible;
            }
        }
        /// <summary>
        /// Setting ListIndex also writes the stored setting, once per car with the same value;
        /// ADDRESS is changed only on the items, because Item has no setting for it.
        /// </summary>
        static public void ChangeIndex(eValueType eValue, int value)
        {
            foreach (SmartMeasureCar car in smartMeasureCars.Values) {
                switch (eValue) {
                    case eValueType.ADDRESS: car.Address.ListIndex = value; break;
                    case eValueType.SPEED_001: car.Speed001.ListIndex = value; break;
                    case eValueType.SPEED_010: car.Speed010.ListIndex = value; break;
                    case eValueType.SPEED_100: car.Speed100.ListIndex = value; break;
                    case eValueType.DISTANCE_001: car.Distance001.ListIndex = value; break;
                    case eValueType.DISTANCE_010: car.Distance010.ListIndex = value; break;
                    case eValueType.DISTANCE_100: car.Distance100.ListIndex = value; break;
                    case eValueType.SLOPE: car.Slope.ListIndex = value; break;
                    case eValueType.GRADE: car.Grade.ListIndex = value; break;
                    case eValueType.LOK_SPEED: car.LokSpeed.ListIndex = value; break;
                    case eValueType.VOLTAGE: car.Voltage.ListIndex = value; break;
                    case eValueType.RADIUS: car.Radius.ListIndex = value; break;
                    case eValueType.BATTERY: car.Battery.ListIndex = value; break;
                }
            }
        }
        /// <summary>
        /// Only the speed, distance and radius items use a unit format. Items start as METRIC and
        /// the constructor does not read this setting, so a new car shows metric values until this
        /// runs.
        /// </summary>
        static public void ChangedUnitFormat()
        {
            foreach (SmartMeasureCar car in smartMeasureCars.Values) {
                car.Speed001.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Speed010.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Speed100.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Distance001.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Distance010.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Distance100.UnitFormat = Helpers.Settings.DistanceUnitFormat;
                car.Radius.UnitFormat = Helpers.Settings.DistanceUnitFormat;
            }
        }

        //Datenpaket
        byte MW_SocketID = 0;
    }
}
