using System;

namespace PrinoVo.Models
{
    /// <summary>
    /// A list whose rows the user can reorder; the platform's sortable list effect calls it.
    /// </summary>
    public interface IOrderable
    {
        event EventHandler OrderChanged;

        void ChangeOrdinal(int oldIndex, int newIndex);
    }
}
