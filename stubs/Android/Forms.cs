// Stand-in for the Xamarin.Forms Android platform (part of the Android host stand-in): Forms.Init
// sets the platform services, LoadApplication starts the app and sends Appearing and Disappearing as
// pages change. It renders nothing: each page that appears is printed with its title, and lines
// typed on standard input stand for the user's touches (see Screen.cs).
using Android.App;
using Android.OS;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Looper.MainThread = Thread.CurrentThread;
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Finds the exported effects, among them the app's.
            Registrar.RegisterAll(new Type[0]);
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always light here, where the Android platform follows the device's theme setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Delay(interval).ContinueWith(x => Looper.Post(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                }));
            }

            /// <summary>
            /// Only prints the address, where the Android platform opens it through an intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Every view measures as zero here, where the Android platform measures its native
            /// view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            /// <summary>
            /// These services throw here, though the Android platform provides them. So animations,
            /// hashing, streams from addresses, isolated storage and quitting fail under this stub.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            // A phone's portrait size, so that each page that appears gets its size.
            application.PageAppearing += (sender, page) =>
            {
                page.IsPlatformEnabled = true;
                page.Layout(new Rectangle(0, 0, 360, 640));
                if (!(page is NavigationPage))
                    Console.WriteLine("{0}: {1}", page.GetType().Name, page.Title);
            };
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            Screen.Start(application);
            Show(application.MainPage);
            application.SendStart();
        }

        static void Show(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (sender, e) =>
                {
                    navigationPage.Peek(1)?.SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigationPage.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigationPage.CurrentPage.SendAppearing();
                };
            }
            page.SendAppearing();
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }
}
