/*
 * Gives the help page its translated title and the platform path of the PDF manual that matches
 * the current translation language.
 */
using PrinoVo.Interfaces;
using PrinoVo.Translation;
using Xamarin.Forms;

namespace PrinoVo.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        public HelpViewModel()
        {
            Title = Translation.Translation.GetTranslation("ButtonHelp");
        }

        public string Document
        {
            get 
            {
                // German, Dutch and Italian each get their own manual, and any other language gets
                // the English one; the platform service builds the path on every read.
                switch (Translation.Translation.Language.TwoLetterISOLanguageName.ToUpper())
                {
                    case "DE": return DependencyService.Get<IPlatformSpecificCode>().BuildAssetsPath("BA_55050_DE.pdf");
                    case "NL": return DependencyService.Get<IPlatformSpecificCode>().BuildAssetsPath("BA_55050_NL.pdf");
                    case "IT": return DependencyService.Get<IPlatformSpecificCode>().BuildAssetsPath("BA_55050_IT.pdf");
                    default:   return DependencyService.Get<IPlatformSpecificCode>().BuildAssetsPath("BA_55050_EN.pdf");
                }
            }
        }

    }
}
