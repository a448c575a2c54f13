/*
 * XAML markup extension that looks up its key through Translation.GetTranslation, giving localized
 * plain text to the markup.
 */
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVo.Translation
{
    [ContentProperty("TranslationKey")]
    public class TranslateExtension : IMarkupExtension
    {
        public string TranslationKey { get; set; } = string.Empty;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // An empty key yields an empty string, and a key with no entry comes back unchanged.
            return Translation.GetTranslation(TranslationKey);
        }
    }
}
