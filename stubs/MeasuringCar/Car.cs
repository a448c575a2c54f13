// Stand-in for the measuring car (a device): a small UDP program on 127.0.0.1 that answers the app's
// protocol as SmartMeasureCar reads and writes it, from the values it is given, and prints each
// command that it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeasuringCar
{
    public class Car : IDisposable
    {
        /// <summary>
        /// The car's port, as the app's UdpTransfer sends to it.
        /// </summary>
        public const int Port = 55050;

        const byte SocketId = 1;
        const int RecordLength = 22;

        /// <summary>
        /// The values the car measures and its configuration, by the names typed as name=value.
        /// </summary>
        public readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            ["speed"] = 0,        // mm/s
            ["slopex"] = 0,       // tenths of a percent
            ["slopey"] = 0,
            ["slopez"] = 0,       // raw yaw rate
            ["lokspeed"] = 0,
            ["voltage"] = 0,      // tenths of a volt
            ["battery"] = 3000,   // mV
            ["address"] = 3,
            ["lokaddress"] = 3,
            ["auto"] = 1,
            ["major"] = 1,
            ["minor"] = 0,
            ["patch"] = 0
        };

        readonly UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        readonly Timer timer;
        readonly TextWriter log;
        IPEndPoint app;
        double distance;
        ushort sequence;

        /// <summary>
        /// Each command received is printed to log.
        /// </summary>
        public Car(TextWriter log)
        {
            this.log = log;
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
            timer = new Timer(x => SendSensorData(), null, 250, 250);
        }

        /// <summary>
        /// Takes "name=value"; gives false for an unknown name or a value that is no number.
        /// </summary>
        public bool Set(string assignment)
        {
            string[] parts = assignment.Split('=');
            lock (Values)
            {
                if (parts.Length != 2 || !Values.ContainsKey(parts[0].Trim().ToLowerInvariant()) || !int.TryParse(parts[1].Trim(), out int value))
                    return false;
                Values[parts[0].Trim().ToLowerInvariant()] = value;
                return true;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            udpClient.Dispose();
        }

        void ReceiveLoop()
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                    Receive(udpClient.Receive(ref sender), sender);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
                // Dispose ends the loop.
            }
        }

        void Receive(byte[] data, IPEndPoint sender)
        {
            lock (Values)
            {
                if (data.Length == 3 && (data[0] & 0xF) == 1)
                {
                    // The ack carries the next sequence the app expects.
                    if ((data[1] | (data[2] << 8)) == (ushort)(sequence + RecordLength))
                        sequence += RecordLength;
                    return;
                }
                if (data.Length < 3 || (data[0] & 0xF) != 2)
                    return;
                switch (data[1])
                {
                    case 0x20:
                        log.WriteLine("reset distance");
                        distance = 0;
                        break;
                    case 0x30:
                        log.WriteLine("calibration");
                        break;
                    case 0x40:
                        log.WriteLine(data.Length > 3 && data[3] == 0x80 ? "screen previous" : "screen next");
                        break;
                    case 0x60:
                        log.WriteLine("read configuration");
                        app = sender;
                        SendConfiguration();
                        break;
                    case 0x61:
                        Values["address"] = (data[3] << 8) | data[4];
                        log.WriteLine("DCC address " + Values["address"]);
                        break;
                    case 0x62:
                        Values["lokaddress"] = (data[3] << 8) | data[4];
                        Values["auto"] = data[5];
                        log.WriteLine("loco address " + Values["lokaddress"] + " auto " + Values["auto"]);
                        break;
                }
            }
        }

        void SendConfiguration()
        {
            byte[] reply = new byte[77];
            reply[0] = (SocketId << 4) | 2;
            reply[1] = 0x60;
            reply[2] = 0x01;
            reply[3] = (byte)Values["major"];
            reply[4] = (byte)Values["minor"];
            reply[5] = (byte)Values["patch"];
            Put(reply, 72, Values["address"], 2);
            Put(reply, 74, Values["lokaddress"], 2);
            reply[76] = (byte)Values["auto"];
            udpClient.Send(reply, reply.Length, app);
        }

        /// <summary>
        /// One record of the current values, under the sequence that the app has acked last; the
        /// distance grows with the speed.
        /// </summary>
        void SendSensorData()
        {
            lock (Values)
            {
                if (app == null)
                    return;
                distance += Values["speed"] * 0.25 / 10;
                byte[] packet = new byte[5 + RecordLength];
                packet[0] = (SocketId << 4) | 1;
                Put(packet, 1, sequence, 2);
                Put(packet, 3, RecordLength, 2);
                Put(packet, 5, Values["speed"], 2);
                Put(packet, 7, (int)distance, 4);
                Put(packet, 11, Values["slopex"], 2);
                Put(packet, 13, Values["slopey"], 2);
                Put(packet, 15, Values["slopez"], 2);
                packet[17] = (byte)Values["lokspeed"];
                Put(packet, 18, Values["voltage"], 2);
                Put(packet, 20, Values["battery"], 2);
                udpClient.Send(packet, packet.Length, app);
            }
        }

        static void Put(byte[] data, int offset, int value, int length)
        {
            for (int i = 0; i < length; i++)
                data[offset + i] = (byte)(value >> (8 * i));
        }
    }
}
