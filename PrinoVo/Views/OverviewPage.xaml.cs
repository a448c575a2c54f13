/*
 * Tabbed page whose tabs and layout come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverviewPage : TabbedPage
    {
        public OverviewPage()
        {
            // Loads the XAML-declared tabs; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
