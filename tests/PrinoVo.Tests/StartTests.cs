/*
 * Tests that drive the app's pages and view models through the Phone helper: the start page, the
 * About version checked against the Android manifest, the help manual picked per culture, and text
 * lookup. UI values are read only inside Phone.Run.
 */
using PrinoVo.ViewModels;
using PrinoVo.Views;
using System;
using System.Globalization;
using System.Xml.Linq;
using Xamarin.Forms;
using Xunit;

namespace PrinoVo.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartShowsInitPageConnecting()
        {
            Phone.Reset();
            // Waits after the reset until the init page is on top, before reading it.
            Phone.Until(() => Phone.Top is InitPage);
            Assert.Equal("Soldera 55050", Phone.Run(() => Phone.Top.Title));
            // Passes whether the connection spinner is still running or the late notice is already
            // shown.
            Assert.True(Phone.Run(() => Phone.Top.FindByName<ActivityIndicator>("ActivityIndicatorIsConnecting").IsRunning || Phone.Top.FindByName<StackLayout>("BlockIsLate").IsVisible));
        }

        [Fact]
        public void AboutShowsTheVersionOfTheManifest()
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // Reads the versionName attribute in the Android namespace from the manifest root
            // copied to the test output folder.
            string version = (string)XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Attribute(android + "versionName");

            Assert.Equal(version, Phone.Run(() => new AboutPage().ViewModel.AppVersion));
        }

        /// <summary>
        /// The fr-FR case expects the English manual.
        /// </summary>
        [Theory]
        [InlineData("de-DE", "BA_55050_DE.pdf.html")]
        [InlineData("nl-NL", "BA_55050_NL.pdf.html")]
        [InlineData("it-IT", "BA_55050_IT.pdf.html")]
        [InlineData("fr-FR", "BA_55050_EN.pdf.html")]
        public void HelpShowsTheManualOfTheLanguage(string language, string manual)
        {
            Translation.Translation.Language = new CultureInfo(language);
            try
            {
                Assert.Equal("file:///android_asset/pdfjs/web/" + manual, Phone.Run(() => new HelpViewModel().Document));
            }
            finally
            {
                // Language is shared static state, so it is cleared even when the assertion fails.
                Translation.Translation.Language = null;
            }
        }

        [Fact]
        public void TextsComeFromTheResourceAndAnUnknownKeyGivesTheKey()
        {
            Assert.Equal("Connecting...", Phone.Run(() => Translation.Translation.GetTranslation("TextConnecting")));
            Assert.Equal("Calibration takes 5-10 seconds and should only be performed at constant temperature without shaking, movement or proximity to magnetic metals."
                + Environment.NewLine + "Attention: The car must remain stationary during calibration!", Phone.Run(() => Translation.Translation.GetTranslation("TextCalibrationText")));
            // A missing key returns the key itself.
            Assert.Equal("NoSuchKey", Phone.Run(() => Translation.Translation.GetTranslation("NoSuchKey")));
        }
    }
}
