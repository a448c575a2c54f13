/*
 * Gives the start page its translated title and nothing else.
 */
namespace PrinoVo.ViewModels
{
    public class InitViewModel : BaseViewModel
    {
        public InitViewModel()
        {
            Title = Translation.Translation.GetTranslation("CaptionSoldera55050");
        }
    }
}
