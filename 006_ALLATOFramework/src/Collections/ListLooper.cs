/*
 * Steps through a list as a ring: moving past the last item goes back to the first, and moving
 * back from the first goes to the last, with the position held in one index that starts at 0.
 */
using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// Looping ListLooper.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ListLooper<T>
    {
        private int m_currentIndex;
        private IList<T> m_list = new List<T>();

        public ListLooper([NotNull] IList<T> argList)
        {
            m_list = argList;
        }

        public T GetNext()
        {
            // With 3 items at index 2, newIndex 3 is not below Count, so the index wraps to 0.
            var newIndex = m_currentIndex + 1;
            if ( m_list.Count > newIndex )
            {
                m_currentIndex = newIndex;
                return m_list[m_currentIndex];
            }
            
            m_currentIndex = 0;
            return m_list[m_currentIndex];
        }

        public T GetPrevious()
        {
            var newIndex = m_currentIndex - 1;
            if (newIndex < 0)
            {
                m_currentIndex = m_list.Count - 1;
                return m_list[m_currentIndex];
            }
            
            m_currentIndex = newIndex;
            return m_list[m_currentIndex];
        }

        public T GetCurrent()
        {
            return m_list[m_currentIndex];
        }

        public void SetCurrent([NotNull]T argT)
        {
            // An absent item gives -1; GetNext then moves to index 0.
            m_currentIndex = m_list.IndexOf(argT);
        }
    }
}
