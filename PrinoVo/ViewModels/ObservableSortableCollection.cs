/*
 * An observable collection that moves one item to a new index, then raises its own OrderChanged
 * event and a Move notification.
 */
using PrinoVo.Models;
using System;
using System.Collections.ObjectModel;

namespace PrinoVo.ViewModels
{
    public class ObservableSortableCollection<T> : ObservableCollection<T>, IOrderable
    {
        public void ChangeOrdinal(int oldIndex, int newIndex)
        {
            int old_index = oldIndex;
            int new_index = newIndex;
            var item = this.Items[oldIndex];

            // The insert happens before the removal, so one index is shifted. Moving 4 to 1
            // inserts at 1, then removes the original, now at 5. Moving 1 to 4 inserts at 5, then
            // removes 1, which leaves the item at 4.
            if (newIndex < oldIndex) {
                old_index++;
            }
            else {
                new_index++;
            }

            this.Items.Insert(new_index, item);
            this.Items.RemoveAt(old_index);

            OrderChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                // The edits go to Items directly, which raises no change events, so this manual
                // Move is what tells bindings about the change. Any exception from a handler is
                // swallowed.
                this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler OrderChanged;
    }
}
