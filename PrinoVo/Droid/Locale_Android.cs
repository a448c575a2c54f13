/*
 * Supplies Android-specific values to shared code through a Xamarin.Forms dependency registration:
 * a URL for an HTML page in the app's pdfjs/web assets, and the installed app's version name.
 */
using Android.Content;
using PrinoVo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(PrinoVo.Droid.Locale_Android))]

namespace PrinoVo.Droid
{
    public class Locale_Android : IPlatformSpecificCode
    {

        public string BuildAssetsPath(string file)
        {
            return "file:///android_asset/pdfjs/web/" + file + ".html";
        }

        public string GetVersion()
        {
            Context context = Android.App.Application.Context;
            // Version name from the installed package's manifest.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
