using MeasuringCar;
using PrinoVo.Models;
using PrinoVo.Views;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PrinoVo.Tests
{
    public class CarTests
    {
        [Fact]
        public void ACarIsFoundAndItsReadingsShowInTheSavedOrder()
        {
            using (Session session = new Session("speed=253", "slopex=25", "slopey=-12", "lokspeed=-40", "voltage=150", "battery=2150"))
            {
                SmartMeasureCar car = session.Page.ViewModel.SmartMeasureCar;
                // Most values are the average of the last eight packets.
                Phone.Until(() => car.Speed001.ValueString == "25.3 cm/s");

                // Saved settings were just cleared, so this is the default panel list, with
                // SPEED_010 and the other hidden types absent.
                Assert.Equal(new[] { Item.eValueType.SPEED_001, Item.eValueType.DISTANCE_001, Item.eValueType.SLOPE, Item.eValueType.GRADE,
                    Item.eValueType.LOK_SPEED, Item.eValueType.VOLTAGE, Item.eValueType.BATTERY },
                    Phone.Run(() => session.Page.ViewModel.Items.Select(x => x.ValueType).ToArray()));
                // Slope shows slopey (-12 gives -1.2%) and grade shows slopex (25 gives 2.5%).
                // Distance is skipped because it grows on every 250 ms tick.
                Assert.Equal(new[] { "25.3 cm/s", "-1.2%", "2.5%", "40", "15.0 V", "50 %" },
                    Phone.Run(() => session.Page.ViewModel.Items.Where(x => x.ValueType != Item.eValueType.DISTANCE_001).Select(x => x.ValueString).ToArray()));
                Assert.NotEqual("", session.Value(car.Time));
            }
        }

        [Fact]
        public void TheConfigurationReplySetsFirmwareAndAddresses()
        {
            // The reply carries major, minor and patch in bytes 3 to 5 and the addresses
            // little-endian at 72 and 74, so 1234 goes out as 0xD2 0x04.
            using (Session session = new Session("major=2", "minor=1", "patch=7", "address=1234", "lokaddress=56", "auto=0"))
            {
                SmartMeasureCar car = session.Page.ViewModel.SmartMeasureCar;
                Assert.Equal("2.1.7", session.Value(car.Firmware));
                Assert.Equal("1234", session.Value(car.Address));
                Assert.Equal("56", session.Value(car.LokAddress));
                Assert.Equal("0", session.Value(car.LokAddressAuto));
            }
        }

        [Fact]
        public void TheToolbarTurnsTheCarsDisplayAndOpensAbout()
        {
            using (Session session = new Session())
            {
                Phone.Run(() => ((IMenuItemController)session.Page.ToolbarItems[0]).Activate());
                session.Printed("screen previous");
                Phone.Run(() => ((IMenuItemController)session.Page.ToolbarItems[1]).Activate());
                session.Printed("screen next");
                Phone.Run(() => ((IMenuItemController)session.Page.ToolbarItems.Single(x => x.Text == "Information")).Activate());
                Phone.Until(() => Phone.Top is AboutPage);
            }
        }

        [Fact]
        public void BackOnInitPageTheScanGoesOnAndAFoundCarIsOpenedOnce()
        {
            // InitPage appears after a lost connection, then again back from About.
            new Session().Dispose();
            InitPage initPage = (InitPage)Phone.Top;
            Phone.Run(() => ((IMenuItemController)initPage.ToolbarItems.Single()).Activate());
            Phone.Until(() => Phone.Top is AboutPage);
            Phone.Run(() => initPage.Navigation.PopAsync());
            Phone.Until(() => Phone.Top is InitPage);
            // After 4.5 s back on InitPage the scan must still be running, with no late block
            // shown.
            Thread.Sleep(4500);
            Assert.False(Phone.Run(() => initPage.FindByName<StackLayout>("BlockIsLate").IsVisible));
            Assert.True(Phone.Run(() => initPage.FindByName<ActivityIndicator>("ActivityIndicatorIsConnecting").IsRunning));

            int opened = 0;
            // Counts MainPage switches; a car that keeps answering must open the readings page
            // just once.
            PropertyChangedEventHandler counter = (sender, e) => opened += e.PropertyName == nameof(Application.MainPage) ? 1 : 0;
            Phone.Run(() => Application.Current.PropertyChanged += counter);
            using (new Car(TextWriter.Null))
            {
                Phone.Until(() => Phone.Top is SmartMeasureCarPage);
                Thread.Sleep(2500);
            }
            Phone.Run(() => Application.Current.PropertyChanged -= counter);
            Assert.Equal(1, opened);
            Phone.Sleep();
        }

        [Fact]
        public void WithoutPacketsTheConnectionIsLostAndInitPageShowsNoConnection()
        {
            Session session = new Session();
            // Only the car stops; nothing puts the app to sleep, so the loss must come from the
            // missing packets alone.
            session.Car.Dispose();

            Phone.Until(() => Phone.Top is InitPage, 25);
            Phone.Until(() => Phone.Top.FindByName<StackLayout>("BlockIsLate").IsVisible, 5);
            Assert.Null(Phone.Run(() => SmartMeasureCar.GetInstance()));
        }

        [Fact]
        public void APacketOutOfSequenceIsNotAppliedAndAckedWithTheExpectedSequence()
        {
            Phone.Reset();
            using (UdpClient car = new UdpClient(new IPEndPoint(IPAddress.Loopback, Services.UdpTransfer.CarPort)))
            {
                car.Client.ReceiveTimeout = 5000;
                Phone.StartScan();
                IPEndPoint app = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(new byte[] { 0x02, 0x60, 0x01, 0x00 }, car.Receive(ref app));

                // The first record is taken whatever its sequence, and 100 plus the 22-byte record
                // gives the ack 122.
                Assert.Equal(new byte[] { 0x31, 122, 0 }, Exchange(car, app, 100, 253));
                // 200 is not the expected 122, so its distance 999 is dropped and the ack still
                // asks for 122.
                Assert.Equal(new byte[] { 0x31, 122, 0 }, Exchange(car, app, 200, 999));
                Assert.Equal("253 cm", Phone.Run(() => SmartMeasureCar.GetInstance().Distance001.ValueString));
                Assert.Equal(new byte[] { 0x31, 144, 0 }, Exchange(car, app, 122, 500));
                Assert.Equal("500 cm", Phone.Run(() => SmartMeasureCar.GetInstance().Distance001.ValueString));
            }
            Phone.Sleep();
        }

        [Fact]
        public void TwoCarsAverageEachItsOwnPackets()
        {
            Phone.Reset();
            using (UdpClient car = new UdpClient(new IPEndPoint(IPAddress.Loopback, Services.UdpTransfer.CarPort)))
            using (UdpClient other = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), Services.UdpTransfer.CarPort)))
            {
                car.Client.ReceiveTimeout = other.Client.ReceiveTimeout = 5000;
                Phone.StartScan();
                IPEndPoint app = new IPEndPoint(IPAddress.Any, 0);
                // Reading the configuration request gives the app's endpoint, which both sockets
                // then send to.
                car.Receive(ref app);

                for (int i = 0; i < 8; i++)
                {
                    Exchange(car, app, i * 22, 1, 100);
                    Exchange(other, app, i * 22, 1, 300);
                }
                // Averaging the first car's own eight records gives 100 mm/s, read as 10.0 cm/s;
                // mixing in the other car would give 200 mm/s, read as 20.0 cm/s.
                Assert.Equal("10.0 cm/s", Phone.Run(() => SmartMeasureCar.GetInstance().Speed001.ValueString));
            }
            Phone.Sleep();
        }

        /// <summary>
        /// Sends one sensor record with the distance and speed, socket id 3, and gives the app's ack.
        /// </summary>
        static byte[] Exchange(UdpClient car, IPEndPoint app, int sequence, int distance, int speed = 0)
        {
            byte[] packet = new byte[5 + 22];
            // 0x31 puts socket id 3 in the high nibble and kind 1, a sensor record, in the low
            // nibble.
            packet[0] = 0x31;
            // Only the low byte of the sequence is set, so sequences must stay below 256.
            packet[1] = (byte)sequence;
            packet[3] = 22;
            packet[5] = (byte)speed;
            packet[6] = (byte)(speed >> 8);
            // Distance fills the two low bytes of the four-byte field at 7 to 10, so 253 goes out
            // as 253, 0.
            packet[7] = (byte)distance;
            packet[8] = (byte)(distance >> 8);
            car.Send(packet, packet.Length, app);
            // Any reply other than an 0x31 ack is skipped until the ack for this record arrives.
            while (true)
            {
                byte[] reply = car.Receive(ref app);
                if (reply[0] == 0x31)
                    return reply;
            }
        }
    }
}
