// Starts the measuring car stand-in (Car.cs). Values come as name=value, on the command line and
// typed while it runs: speed slopex slopey slopez lokspeed voltage battery address lokaddress auto
// major minor patch.
using System;

namespace MeasuringCar
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (Car car = new Car(Console.Out))
            {
                foreach (string arg in args)
                    if (!car.Set(arg))
                        Console.WriteLine("unknown: " + arg);
                Console.WriteLine("car on 127.0.0.1:" + Car.Port);
                string line;
                while ((line = Console.ReadLine()) != null)
                    foreach (string assignment in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        if (!car.Set(assignment))
                            Console.WriteLine("unknown: " + assignment);
                // With no input left it goes on answering until it is stopped.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
