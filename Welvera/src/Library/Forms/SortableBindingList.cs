using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Library.Forms
{
    /// <summary>
    /// A BindingList that a grid can sort by a clicked column: the items are ordered by the value of
    /// that property, ascending or descending. Items added while sorted go to their sorted place, so
    /// a list refilled item by item keeps the order the user chose.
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
            // Each row is reported changed rather than the list reset: a reset moves the grid's
            // current cell, and Mono's grid scrolling to it from a header click froze every window.
            for (int i = 0; i < items.Count; i++)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, i));
        }

        protected override void InsertItem(int index, T item)
        {
            if (isSorted)
            {
                int sign = sortDirection == ListSortDirection.Ascending ? 1 : -1;
                object value = sortProperty.GetValue(item);
                index = 0;
                while (index < Count && sign * Comparer<object>.Default.Compare(sortProperty.GetValue(Items[index]), value) <= 0)
                    index++;
            }
            base.InsertItem(index, item);
        }

        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
