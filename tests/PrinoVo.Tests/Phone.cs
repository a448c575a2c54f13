using MeasuringCar;
using PrinoVo.Views;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoVo.Tests
{
    /// <summary>
    /// The app, started once as the example starts it, on a main thread of its own.
    /// </summary>
    static class Phone
    {
        static readonly string settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly().GetName().Name, "settings.txt");

        static Phone()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            File.Delete(settings);
            new Thread(() => PrinoVo.Example.Program.Main()) { IsBackground = true }.Start();
            // Forms.Init is first awaited, then the App.
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    return Device.RuntimePlatform != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            });
            Until(() => Application.Current?.MainPage != null);
        }

        /// <summary>
        /// Starts the app if it is not running, and forgets what it saved.
        /// </summary>
        public static void Reset()
        {
            File.Delete(settings);
        }

        public static T Run<T>(Func<T> func) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(func).Result : func();

        public static void Run(Action action) => Run(() => { action(); return 0; });

        public static Page Top => Run(() => ((NavigationPage)Application.Current.MainPage).CurrentPage);

        /// <summary>
        /// Waits for a condition, looked at on the main thread.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Taps "Start scan" on the InitPage.
        /// </summary>
        public static void StartScan()
        {
            Until(() => Top is InitPage);
            Run(() => ((IButtonController)((StackLayout)Top.FindByName("BlockIsLate")).Children.OfType<Button>().Single()).SendClicked());
        }

        /// <summary>
        /// Answers the next question with Yes or No.
        /// </summary>
        public static void Answer(bool yes)
        {
            object subscriber = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, arguments) =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
                arguments.SetResult(yes);
            });
        }

        /// <summary>
        /// The app sleeps (App.OnSleep stops every car) and is back on InitPage once the
        /// connection counts as lost.
        /// </summary>
        public static void Sleep()
        {
            Run(() => Application.Current.SendSleep());
            Until(() => Top is InitPage && Models.SmartMeasureCar.GetInstance() == null);
        }
    }

    /// <summary>
    /// A car stand-in on loopback, found by the app: the readings page is on top.
    /// </summary>
    sealed class Session : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly Car Car;

        public Session(params string[] values)
        {
            Phone.Reset();
            Car = new Car(TextWriter.Synchronized(Log));
            foreach (string value in values)
                Car.Set(value);
            Phone.StartScan();
            Phone.Until(() => Phone.Top is SmartMeasureCarPage page && page.ViewModel.SmartMeasureCar.Firmware.ValueString != "");
            Page = (SmartMeasureCarPage)Phone.Top;
        }

        public SmartMeasureCarPage Page { get; }

        public string Value(Models.Item item) => Phone.Run(() => item.ValueString);

        /// <summary>
        /// Opens the settings menu through the readings page's toolbar.
        /// </summary>
        public ConfigPage OpenSettings()
        {
            Phone.Run(() => ((IMenuItemController)Page.ToolbarItems.Single(x => x.Text == "Settings")).Activate());
            Phone.Until(() => Phone.Top is ConfigPage);
            return (ConfigPage)Phone.Top;
        }

        /// <summary>
        /// Taps the row of the settings menu on top with the caption.
        /// </summary>
        public void Tap(string caption)
        {
            Phone.Run(() => ((ConfigPage)Phone.Top).ViewModel.Items.Single(x => x.Caption == caption).OnClicked.Execute(null));
        }

        public string Text(string caption) => Phone.Run(() => ((ConfigPage)Phone.Top).ViewModel.Items.Single(x => x.Caption == caption).Text);

        /// <summary>
        /// Waits until the car has printed text.
        /// </summary>
        public void Printed(string text)
        {
            Phone.Until(() => Log.ToString().Contains(text), 5);
        }

        public void Dispose()
        {
            Car.Dispose();
            Thread.Sleep(300);
            Phone.Sleep();
        }
    }
}
