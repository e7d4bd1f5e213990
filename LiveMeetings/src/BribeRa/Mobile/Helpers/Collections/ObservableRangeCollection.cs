/*
 * An observable collection that can start empty or start with the items of an existing sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BribeRa.Mobile.Helpers.Collections
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
