// Stand-in for the Android host (the Android workload is not served here): the Android types and
// members that Droid/ calls, plain. It renders nothing; Forms.cs beside it is the Xamarin.Forms
// platform part, and the main thread is the Looper below.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The host's create step, as Android's Instrumentation.callActivityOnCreate.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public class Application : Context
    {
        /// <summary>
        /// The application context; the host sets it before the first activity starts.
        /// </summary>
        public static Context Context { get; set; }
    }
}

namespace Android.Content
{
    /// <summary>
    /// The installed package is the AndroidManifest.xml beside the program.
    /// </summary>
    public class Context
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => (string)Manifest.Attribute("package");

        public PackageManager PackageManager { get; } = new PackageManager();

        internal static string VersionName => (string)Manifest.Attribute(android + "versionName");
    }

    public class ClipData
    {
        public static ClipData NewPlainText(string label, string text)
        {
            // Label and text are dropped and an empty clip is returned, unlike Android, whose clip
            // holds them.
            return new ClipData();
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and the flags are ignored, and the version comes from the manifest
            // file beside the program. Android instead looks up the installed package and throws
            // for an unknown name.
            return new PackageInfo { VersionName = Context.VersionName };
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        Pie = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 28, where Android gives the API level of the running
            /// device.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Pie;
        }
    }

    /// <summary>
    /// The main thread's queue: Loop runs what is posted, on the thread that called it, until the
    /// process ends.
    /// </summary>
    public static class Looper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        internal static Thread MainThread { get; set; }

        internal static void Post(Action action)
        {
            queue.Add(action);
        }

        public static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
            foreach (Action action in queue.GetConsumingEnumerable())
                action();
        }

        class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Looper.Post(() => d(state));
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int R, G, B;

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color { R = red, G = green, B = blue };
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public Graphics.Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4
    }

    public class DragEvent
    {
        public DragAction Action { get; set; }
        public float X { get; set; }
        public float Y { get; set; }

        public float GetX() => X;
        public float GetY() => Y;
    }

    public class View
    {
        public event EventHandler<DragEventArgs> Drag;

        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, object myLocalState, int flags)
        {
            // Starts no drag and raises no drag events. It returns true whenever a Drag handler is
            // attached, where Android's returns whether the system started the drag.
            return Drag != null;
        }

        public class DragShadowBuilder
        {
            public DragShadowBuilder(View view)
            {
            }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEvent Event { get; set; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
    }
}

namespace Android.Widget
{
    public class AdapterView : ViewGroup
    {
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>
        /// Nothing is laid out, so no point falls on a row.
        /// </summary>
        public int PointToPosition(int x, int y) => -1;

        public class ItemLongClickEventArgs : EventArgs
        {
            public View View { get; set; }
            public int Position { get; set; }
            public bool Handled { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        public int HeaderViewsCount { get; set; }
    }
}
