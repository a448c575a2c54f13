using PrinoVo.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Forms;

namespace PrinoVo.Services
{
    /// <summary>
    /// The app's one UDP socket. Discovery, acks and commands go to the car's port, and every
    /// datagram that comes back is handed to the car registered for its sender.
    /// </summary>
    public class UdpTransfer
    {
        /// <summary>
        /// The port every car listens on.
        /// </summary>
        public const int CarPort = 55050;

        /// <summary>
        /// Where discovery is sent: the broadcast address reaches every car on the Wi-Fi.
        /// </summary>
        public static IPAddress DiscoverAddress { get; set; } = IPAddress.Broadcast;

        static UdpTransfer instance;
        static Timer discoverTimer;

        private readonly UdpClient udpClient;

        private UdpTransfer()
        {
            // A free local port, so that a car on the same machine can hold its own port.
            udpClient = new UdpClient(0) { EnableBroadcast = true };
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Asks for the configuration once a second until StopDiscover; every car that hears it
        /// answers with its configuration reply.
        /// </summary>
        public static void StartDiscover()
        {
            if (instance == null)
                instance = new UdpTransfer();
            if (discoverTimer == null)
                discoverTimer = new Timer(x => instance.SendCommand(DiscoverAddress, new byte[] { 0x02, 0x60, 0x01, 0x00 }), null, 0, 1000);
        }

        /// <summary>
        /// Stops only the repeating; the socket keeps receiving, so a car that answers late is
        /// still registered.
        /// </summary>
        public static void StopDiscover()
        {
            discoverTimer?.Dispose();
            discoverTimer = null;
        }

        public void SendAck(IPAddress ipAddress, byte socketId, uint sequence)
        {
            SendCommand(ipAddress, new byte[] { (byte)((socketId << 4) | 0x1), (byte)(sequence & 0xFF), (byte)(sequence >> 8) });
        }

        public void SendCommand(IPAddress ipAddress, byte[] data)
        {
            udpClient.Send(data, data.Length, new IPEndPoint(ipAddress, CarPort));
        }

        private void ReceiveLoop()
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data = udpClient.Receive(ref sender);
                IPAddress address = sender.Address;
                // The cars' items are bound to the pages, so packets are handled on the main thread.
                Device.BeginInvokeOnMainThread(() => Receive(address, data));
            }
        }

        private void Receive(IPAddress address, byte[] data)
        {
            SmartMeasureCar car;
            try
            {
                car = SmartMeasureCar.GetInstance(this, address);
            }
            catch (Exception)
            {
                // This device's own broadcast comes back to it and is no car.
                return;
            }
            car.Receive(data);
        }
    }
}
