// The start: does Android's part and no more. It sets the application context, creates the
// activity marked as launcher, runs its create step and then the main loop until it is stopped.
// Discovery goes to this machine's loopback, where the car stand-in listens.
using Android.App;
using Android.OS;
using System;
using System.Linq;
using System.Net;
using System.Reflection;

namespace PrinoVo.Example
{
    public static class Program
    {
        public static void Main()
        {
            PrinoVo.Services.UdpTransfer.DiscoverAddress = IPAddress.Loopback;
            Application.Context = new Application();
            Type launcher = Assembly.Load("PrinoVo.Android").GetTypes()
                .First(x => x.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity activity = (Activity)Activator.CreateInstance(launcher);
            activity.PerformCreate(null);
            Looper.Loop();
        }
    }
}
