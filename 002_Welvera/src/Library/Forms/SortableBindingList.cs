using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Library.Forms
{
    /// <summary>
    /// A BindingList that a grid can sort by a clicked column: the items are ordered by the value of
    /// that property, ascending or descending.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private ListSortDirection sortDirection;
        private PropertyDescriptor sortProperty;

        protected override bool SupportsSortingCore { get { return true; } }
        protected override bool IsSortedCore { get { return isSorted; } }
        protected override ListSortDirection SortDirectionCore { get { return sortDirection; } }
        protected override PropertyDescriptor SortPropertyCore { get { return sortProperty; } }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            List<T> items = (List<T>)Items;
            List<T> sorted = direction == ListSortDirection.Ascending
                ? items.OrderBy(x => prop.GetValue(x)).ToList()
                : items.OrderByDescending(x => prop.GetValue(x)).ToList();
            items.Clear();
            items.AddRange(sorted);
            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
