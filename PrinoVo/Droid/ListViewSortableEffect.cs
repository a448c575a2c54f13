using Android.Content;
using Android.Views;
using Android.Widget;
using PrinoVo.Models;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Soldera")]
[assembly: ExportEffect(typeof(PrinoVo.Droid.ListViewSortableEffect), "ListViewSortableEffect")]

namespace PrinoVo.Droid
{
    /// <summary>
    /// Lets the user reorder a list: a long press on a row starts a drag, and the drop on another
    /// row moves it there through the IOrderable items source of the Forms list.
    /// </summary>
    public class ListViewSortableEffect : PlatformEffect
    {
        private int dragPosition = -1;

        protected override void OnAttached()
        {
            Android.Widget.ListView listView = (Android.Widget.ListView)Control;
            listView.ItemLongClick += ListView_ItemLongClick;
            listView.Drag += ListView_Drag;
        }

        protected override void OnDetached()
        {
            Android.Widget.ListView listView = (Android.Widget.ListView)Control;
            listView.ItemLongClick -= ListView_ItemLongClick;
            listView.Drag -= ListView_Drag;
        }

        private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            dragPosition = e.Position;
            e.Handled = e.View.StartDrag(ClipData.NewPlainText(string.Empty, string.Empty), new Android.Views.View.DragShadowBuilder(e.View), null, 0);
        }

        private void ListView_Drag(object sender, Android.Views.View.DragEventArgs e)
        {
            // Every drag event is taken, so that the list is told of the drop.
            e.Handled = true;
            if (e.Event.Action != DragAction.Drop)
                return;

            Android.Widget.ListView listView = (Android.Widget.ListView)Control;
            // The native list counts its header view among its rows; the Forms list does not.
            int from = dragPosition - listView.HeaderViewsCount;
            int to = listView.PointToPosition((int)e.Event.GetX(), (int)e.Event.GetY()) - listView.HeaderViewsCount;
            dragPosition = -1;

            IEnumerable itemsSource = ((Xamarin.Forms.ListView)Element).ItemsSource;
            if (itemsSource is IOrderable orderable && itemsSource is IList items
                && from >= 0 && from < items.Count && to >= 0 && to < items.Count && from != to)
            {
                orderable.ChangeOrdinal(from, to);
            }
        }
    }
}
