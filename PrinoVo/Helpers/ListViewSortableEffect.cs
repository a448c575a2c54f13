/*
 * Gives shared code a platform effect looked up by the name "Soldera.ListViewSortableEffect".
 */
using Xamarin.Forms;

namespace PrinoVo.Helpers
{
    public class ListViewSortableEffect : RoutingEffect
    {
        public ListViewSortableEffect() : base("Soldera.ListViewSortableEffect")
        { }
    }
}
