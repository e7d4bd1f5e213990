/*
 * Keeps a list scrolled to its last item: when ItemsSource is replaced, or the current source
 * reports an addition, the list jumps without animation so that the last item sits at the bottom
 * of the view.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace BribeRa.Mobile.Controls
{
    /// <summary>
    /// A list for conversations: the newest item, the last of the source, stays in view at the
    /// bottom as items are added.
    /// </summary>
    public class ReverseListView : ListView
    {
        /// <summary>
        /// This is the source currently subscribed to. It is held so the handler can be removed
        /// from the old source before a new one is attached; otherwise a replaced source would
        /// still scroll this list.
        /// </summary>
        private INotifyCollectionChanged watched;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                if (watched != null)
                {
                    watched.CollectionChanged -= OnItemsChanged;
                }
                watched = ItemsSource as INotifyCollectionChanged;
                if (watched != null)
                {
                    watched.CollectionChanged += OnItemsChanged;
                }
                ScrollToNewest();
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions scroll; removals, moves, replaces and resets leave the position
            // alone.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ScrollToNewest();
            }
        }

        private void ScrollToNewest()
        {
            var newest = (ItemsSource as IEnumerable)?.Cast<object>().LastOrDefault();
            // A null or empty source, or a last item that is null, scrolls nothing.
            if (newest != null)
            {
                ScrollTo(newest, ScrollToPosition.End, false);
            }
        }
    }
}
