/*
 * Starts the Android app. The launcher activity stores itself in a static property, tints the
 * status bar on API 21 and later, then initializes Xamarin.Forms and loads the shared App. Screen
 * size and orientation changes are declared as handled by the activity, so rotating the device
 * does not rerun OnCreate.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using System;
using Android.Graphics;

namespace PrinoVo.Droid
{
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        ///     Static reference of the activity.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            // The tab and toolbar layouts are assigned before base.OnCreate, which is where the
            // Forms base activity uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            Instance = this;

            #region Statusbar Colour
            // SetStatusBarColor only exists from API 21, and any exception is swallowed, so a
            // colouring failure never stops startup.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                try
                {
                    var window = Window;
                    window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    window.SetStatusBarColor(Color.Rgb(227, 0, 15));
                }
                catch (Exception)
                {
                }
            }
            #endregion

            base.OnCreate(bundle);

            // Forms must be initialized before App is constructed.
            Xamarin.Forms.Forms.Init(this, bundle);

            LoadApplication(new App());
        }
    }
}
