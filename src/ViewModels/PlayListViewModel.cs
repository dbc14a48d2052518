using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace MediaController.ViewModels
{
    /// <summary>
    /// A renderer's playlist. After every change each item's Number is its 1-based place, so a
    /// number always names one row.
    /// </summary>
    public class PlayListViewModel : ObservableCollection<PlayListItemViewModel>
    {
        private static Random _random = new Random();

        /// <summary>
        /// Reorders the items at random. The item at index keeps its place; for -1 the current
        /// track does.
        /// </summary>
        public void Shuffle(int index)
        {
            List<PlayListItemViewModel> order = this.ToList();
            int fixedIndex = index >= 0 ? index : order.FindIndex(p => p.CurrentTrack);
            List<int> places = Enumerable.Range(0, order.Count).Where(i => i != fixedIndex).ToList();

            // Fisher–Yates over the places other than the fixed one.
            for (int k = places.Count - 1; k > 0; k--)
            {
                int j = _random.Next(k + 1);
                PlayListItemViewModel item = order[places[k]];
                order[places[k]] = order[places[j]];
                order[places[j]] = item;
            }
            Reorder(order);
        }

        /// <summary>
        /// Restores the order in which the items were added. As in Shuffle(-1), the current track
        /// keeps its place and the other items take the other places; with no current track the
        /// whole order is restored.
        /// </summary>
        public void UnShuffle()
        {
            int current = this.ToList().FindIndex(p => p.CurrentTrack);
            List<PlayListItemViewModel> order = this.Where((p, i) => i != current).OrderBy(p => p.ListIndex).ToList();
            if (current >= 0)
            {
                order.Insert(current, this[current]);
            }
            Reorder(order);
        }

        /// <summary>
        /// Moves the items into the given order, so bindings see each move.
        /// </summary>
        private void Reorder(IList<PlayListItemViewModel> order)
        {
            for (int i = 0; i < order.Count; i++)
            {
                int from = IndexOf(order[i]);
                if (from != i)
                {
                    Move(from, i);
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Number = (i + 1).ToString();
            }
            base.OnCollectionChanged(e);
        }
    }
}
