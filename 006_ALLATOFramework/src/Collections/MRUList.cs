using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// this collection keeps items in order of most recently accessed. This is optimized for items are usually added 
    /// and enumerated, but usuallly not changed or removed from the list.
    /// 
    /// The most recently used item becomes the first item in the collection. Items are removed from the end of the collection.
    /// Whenever a file is added to the collection, if the filename is already in the collection, it will be moved to the beginning of the collection.
    /// </summary>
    [Serializable]
    public class MRUList
    {
        private int maxSize;

        #region Properties

        public int MaxSize
        {
            get
            {
                // Any value below 1, including 0 set through the setter, reads back as 10 and is
                // written back to the field.
                if(maxSize < 1)
                {
                    maxSize = 10;
                }

                return maxSize;
            }
            set { maxSize = value; }
        }
        #endregion

        [NotNull]
        public readonly List<string> internalList = new List<string>();

        #region Constructor

        public MRUList()
        {
            maxSize = 10;
        }

        public MRUList(int size)
        {
            MaxSize = size;
        }
        #endregion

        #region Copy Constructor

        /// <summary>
        /// A null source gives an empty list with size 10. Otherwise the strings are copied into a
        /// new list.
        /// </summary>
        public MRUList(MRUList mruList)
            : this(mruList?.MaxSize ?? 10)
        {

            var list = mruList?.internalList;
            internalList = list != null
                ? new List<string>(list)
                : new List<string>();
        }
        #endregion

        public void Add(string item)
        {
            // Appends without the uniqueness and size rules that Use applies.
            internalList.Add(item);
        }



        /// <summary>
        /// This function inserts the value into the list, but first removes it (searches for it), so only the latest set
        /// item remains (unique list). The order of the items is corrected to put the lastly used item to the top (insert at 0).
        /// If the list contains more entries then maximum allowed, it removes the last entry in the list.
        /// </summary>
        /// <param name="value"></param>
        public void Use(String value)
        {
            int rootFileIndexInMru = internalList.IndexOf(value);

            if (rootFileIndexInMru >= 0)
                internalList.RemoveAt(rootFileIndexInMru);

            // Frees room before inserting. With MaxSize 3 and 3 items, RemoveRange(2, 1) leaves 2,
            // and the insert brings it back to 3.
            if (internalList.Count >= MaxSize)
            {
                // Unreachable through the getter, which never returns below 1.
                if (MaxSize == 0)
                    internalList.Clear();
                else
                    internalList.RemoveRange(Math.Max(MaxSize - 1, 0), Math.Max(0, internalList.Count - MaxSize + 1));
            }

            internalList.Insert(0, value); //add the most recent file at the top of the list
        }

        /// <summary>
        /// returns the last item used (top entry).
        /// </summary>
        public string? Top
        {
            get
            {
                if (internalList.Count <= 0)
                    return null;

                return internalList[0];
            }
        }

        public int Count
        {
            get
            {
                return internalList.Count;
            }
        }

        public bool Contains(String item)
        {
            return internalList.Contains(item);
        }

        public void Clear()
        {
            internalList.Clear();
        }

        public void Remove(String item)
        {
            internalList.Remove(item);
        }

        public void RemoveAt(Int32 index)
        {
            internalList.RemoveAt(index);
        }

        /// <summary>
        /// returns the list of strings
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public IEnumerable<string> AsEnumerable() { return internalList; }

        public IEnumerator<String> GetEnumerator() { return internalList.GetEnumerator(); }

        public string this[int index]
        {
            get
            {
                return internalList[index];
            }
            set
            {
                internalList[index] = value;
            }
        }

        public int IndexOf(string path)
        {
            return internalList.IndexOf(path);
        }
    }
}
