using System;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;

namespace PrinoVo.Translation
{
    public class Translation
    {
        #region private variables

        /// <summary>
        /// Created on the first non-UWP lookup, against the assembly holding the resources.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() =>
            new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        /// <summary>
        /// Built once on first UWP lookup for the Language of that moment; changing Language later
        /// does not change the UWP results.
        /// </summary>
        private static IDictionaryEnumerator translationDictionaryEnumerator = null;

        private static CultureInfo language = null;

        #endregion private variables

        #region constant values

        /// <summary>
        /// Must match the embedded resource name that TranslationResource also uses.
        /// </summary>
        private const string ResourceId = "PrinoVo.Translation.TranslationResource";

        #endregion constant values

        #region public properties

        public static CultureInfo Language
        {
            get
            {
                // Null means the current UI culture is read at the next get and kept from then on;
                // setting null makes it read again.
                if (language == null)
                {
                    language = CultureInfo.CurrentUICulture;
                }
                return language;
            }
            set
            {
                language = value;
            }
        }
        #endregion public properties

        #region public methods

        /// <summary>
        /// Get the translation for a app translation entry.
        /// </summary>
        /// <param name="key">The translation entry key</param>
        /// <returns>The localized text if entry is found, otherwise original text.</returns>
        public static string GetTranslation(string key, bool asHtmlCode = false)
        {
            // A null or empty key gives an empty string, not the key.
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }
            // for UWP use strange procedure
            if ("UWP".Equals(Device.RuntimePlatform))
            {
                // code for UWP
                if (translationDictionaryEnumerator == null)
                    translationDictionaryEnumerator = TranslationResource.ResourceManager.GetResourceSet(Language, true, true).GetEnumerator();

                // The enumerator is shared and left where the last search stopped, so without
                // Reset keys before that point would never be found.
                translationDictionaryEnumerator.Reset();

                // find the translation in the resource file
                while (translationDictionaryEnumerator.MoveNext())
                    if (((string)translationDictionaryEnumerator.Key).Equals(key))
                    {
                        if (asHtmlCode)
                            return ConvertToHtml(translationDictionaryEnumerator.Value.ToString());
                        else
                            return ConvertToPlainText(translationDictionaryEnumerator.Value.ToString());
                    }
                // translation not found
                return key;
            }

            // code for Android, IOS et al.
             
            var translation = resmgr.Value.GetString(key, Language);
            // A missing entry falls back to the key, which still goes through the same conversion.
            if (translation == null)
            {
                translation = key;
            }
            if (asHtmlCode)
                return ConvertToHtml(translation);
            else
                return ConvertToPlainText(translation);
        }

        /// <summary>
        /// Converts text containing splies and line breaks to plain text.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <returns>The converted text.</returns>
        private static string ConvertToPlainText(string text)
        {
            // convert line break to environment independet line break and delete splies
            return text.Replace("\\\\", Environment.NewLine);
        }

        /// <summary>
        /// Converts text containing splies and line breaks to HTML code.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <returns>The converted text.</returns>
        private static string ConvertToHtml(string text)
        {
            // Encoding comes first so the inserted <br> tags are not escaped themselves.
            return System.Net.WebUtility.HtmlEncode(text).Replace("\\\\", "<br>");
        }

        /// <summary>
        /// Checks if an translation is available.
        /// </summary>
        /// <param name="key">The translation entry key</param>
        /// <returns>True if translation entry is found, false otherwise.</returns>
        public static bool HasTranslation(string key)
        {
            // A null or empty key counts as having no translation.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // for UWP use strange procedure
            if ("UWP".Equals(Device.RuntimePlatform))
            {
                // code for UWP
                if (translationDictionaryEnumerator == null)
                    translationDictionaryEnumerator = TranslationResource.ResourceManager.GetResourceSet(Language, true, true).GetEnumerator();
                
                translationDictionaryEnumerator.Reset();

                // find the translation in the resource file
                while (translationDictionaryEnumerator.MoveNext())
                    if (((string)translationDictionaryEnumerator.Key).Equals(key))
                        return true;
            }
            else
            {
                // code for Android, IOS et al.
                return (resmgr.Value.GetString(key, Language) != null);
            }
            // Reached only on UWP when no entry matches the key.
            return false;
        }

        #endregion public methods
    }
}
