/*
 * An observable list of CorrespondingPoint that tracks a selected point and a last-used id cursor.
 * All list changes and point property changes are re-raised through CollectionOrContentChanged.
 * OnCollectionChanged subscribes to points as they arrive and unsubscribes as they leave. It also
 * drops a selection whose point is gone, resets the cursor to the last point's id, and reports a
 * selection change when the selected index moved. The id helpers then start from that cursor to
 * find free ids, or cycle through existing ids in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ALLATO.Core.Correspondence
{
    public class CorrespondingPointCollection : ObservableCollection<CorrespondingPoint>, ICloneable
    {
        public const string CorrespondingPointCollectionProperty = "CorrespondingPointCollection";
        public const string CorrespondingPointCollectionSelectionProperty = "CorrespondingPointCollectionSelection";
        private CorrespondingPoint selectedItem = null;
        /// <summary>
        /// Starting point for the free-id searches; falls back to 1 when no point defines it.
        /// </summary>
        private int lastUsedId = 1;
        /// <summary>
        /// Selected index recorded before a list change, compared afterwards to decide whether a
        /// selection event is due.
        /// </summary>
        private int knownSelectedIndex = -1;
        #region Constructors

        public CorrespondingPointCollection()
        {
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// -1 means no selection; the getter recomputes from the selected point, so it follows
        /// items that shift position.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return IndexOf(selectedItem);
            }
            set
            {
                // -1 is accepted and clears the selection; anything outside -1..Count-1 throws.
                if (value < -1 || value >= Count)
                {
                    throw new IndexOutOfRangeException();
                }
                else if (IndexOf(selectedItem) != value)
                {
                    selectedItem = (value >= 0) ? this[value] : null;
                    knownSelectedIndex = value;
                    // Selecting a point moves the id cursor to that point's id.
                    lastUsedId = (value >= 0) ? this[value].Id : 1;
                    if (CollectionOrContentChanged != null)
                        CollectionOrContentChanged(this, new PropertyChangedEventArgs(CorrespondingPointCollectionSelectionProperty));
                }
            }
        }

        public CorrespondingPoint SelectedItem
        {
            get { return selectedItem; }
            // Points not in the collection are ignored, so null cannot clear the selection here,
            // and unlike SelectedIndex no event is raised.
            set
            {
                if (Contains(value))
                {
                    selectedItem = value;
                    knownSelectedIndex = IndexOf(value);
                }
            }
        }

        #endregion Public methods

        #region Overriding ObservableCollection methods

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Captured before knownSelectedIndex is overwritten below, so the selection event can
            // compare old and new.
            int oldSelectedIndex = knownSelectedIndex;
            base.OnCollectionChanged(e);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (CorrespondingPoint c in e.NewItems)
                    {
                        c.PropertyChanged += item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CorrespondingPoint c in e.OldItems)
                    {
                        c.PropertyChanged -= item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (CorrespondingPoint c in e.OldItems)
                    {
                        c.PropertyChanged -= item_PropertyChanged;
                    }
                    foreach (CorrespondingPoint c in e.NewItems)
                    {
                        c.PropertyChanged += item_PropertyChanged;
                    }
                    break;
            }
            // Clears the selection when its point was removed.
            if (!Contains(selectedItem))
            {
                selectedItem = null;
            }
            // Example: points with ids 3, 7, 5 in that order set the cursor to 5, so
            // GetNextAvailableId then returns 6.
            lastUsedId = (this.Count > 0) ? this[Count-1].Id : 1;
            knownSelectedIndex = SelectedIndex;
            if (CollectionOrContentChanged != null)
                CollectionOrContentChanged(this, new PropertyChangedEventArgs(CorrespondingPointCollectionProperty));
            // Example: removing a point before the selected one shifts its index from 2 to 1, so a
            // selection event fires although the same point stays selected.
            if (CollectionOrContentChanged != null && SelectedIndex != oldSelectedIndex)
                CollectionOrContentChanged(this, new PropertyChangedEventArgs(CorrespondingPointCollectionSelectionProperty));
        }

        /// <summary>
        /// Forwarded with the point, not the collection, as sender.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CorrespondingPoint.CorrespondingPointIdProperty)
            {
                lastUsedId = ((CorrespondingPoint)sender).Id;
            }
            if (CollectionOrContentChanged != null)
                CollectionOrContentChanged(sender, new PropertyChangedEventArgs(e.PropertyName));
        }

        /// <summary>
        /// Clear does not list old items in its event, so handlers are detached here before the
        /// base clears.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (CorrespondingPoint c in this)
            {
                c.PropertyChanged -= item_PropertyChanged;
            }
            base.ClearItems();
        }

        #endregion Overriding ObservableCollection methods

        #region CollectionOrContentChanged Members

        public event PropertyChangedEventHandler CollectionOrContentChanged;

        #endregion

        /// <summary>
        /// Climbs from the cursor past ids below 1 and ids in use, and stores the result, so
        /// repeated calls without adding return the same id. Example: ids 1, 2, 4 with cursor 1
        /// give 3.
        /// </summary>
        public int GetNextAvailableId()
        {
            while (lastUsedId < 1 || this.Any(x => x.Id == lastUsedId))
                lastUsedId++;
            return lastUsedId;
        }

        /// <summary>
        /// Steps down while the id is taken; if that passes below 1 it falls back to climbing.
        /// Example: ids 1, 2, 3 with cursor 3 reach 0, then GetNextAvailableId climbs to 4.
        /// </summary>
        public int GetPreviousAvailableId()
        {
            while(this.Any(x => x.Id == lastUsedId))
                lastUsedId--;
            if (lastUsedId < 1)
                return GetNextAvailableId();
            return lastUsedId;
        }

        /// <summary>
        /// Cycles through distinct ids in ascending order, wrapping at the end. Example: ids 2, 5,
        /// 9 with 9 selected give 2; with no selection the smallest, with no points 1.
        /// </summary>
        public int GetNextId()
        {
            List<int> ids = this.Select(x => x.Id).Distinct().ToList();
            ids.Sort();
            if (ids.Count == 0)
                return 1;
            if (SelectedItem == null)
                return ids[0];
            int selectedIndex = ids.IndexOf(SelectedItem.Id) + 1;
            if (selectedIndex >= ids.Count)
                return ids[0];
            return ids[selectedIndex];
        }

        public int GetPreviousId()
        {
            List<int> ids = this.Select(x => x.Id).Distinct().ToList();
            ids.Sort();
            // Same walk as GetNextId over the descending list: 2 selected among 9, 5, 2 wraps to
            // 9, and no selection gives the largest.
            ids.Reverse();
            if (ids.Count == 0)
                return 1;
            if (SelectedItem == null)
                return ids[0];
            int selectedIndex = ids.IndexOf(SelectedItem.Id) + 1;
            if (selectedIndex >= ids.Count)
                return ids[0];
            return ids[selectedIndex];
        }
        #region ICloneable Members

        /// <summary>
        /// Copies each point through the copy constructor, then restores the selection by index,
        /// which the new list's order keeps valid.
        /// </summary>
        public object Clone()
        {
            CorrespondingPointCollection cpc = new CorrespondingPointCollection();
            foreach (CorrespondingPoint c in this)
            {
                cpc.Add(new CorrespondingPoint(c));
            }
            cpc.SelectedIndex = SelectedIndex;
            return cpc;
        }

        #endregion

        bool ValidateIds()
        {
            // True when no two points share an id.
            return !this.GroupBy(c => c.Id).Any(g => g.Count() > 1);
        }

        public ImgCore.IC_CorrespondencePoint[] ToICCorrespondencePointArray()
        {
            ImgCore.IC_CorrespondencePoint[] outputPoints = new ImgCore.IC_CorrespondencePoint[Count];
            for (int i = 0; i < Count; i++)
            {
                // Builds fresh values in list order with type set to 0.
                outputPoints[i] = new ImgCore.IC_CorrespondencePoint()
                {
                    id=this[i].Id,
                    type = 0,
                    x = this[i].X,
                    y = this[i].Y
                };
            }
            return outputPoints;
        }
    }
}
