/*
 * Hides a separator that would otherwise be the first or last available entry of a drop-down, each
 * time that drop-down opens. The subscribe method walks the menu tree recursively like the
 * duplicate cleaner, and the safe wrapper logs any exception and returns false.
 */
using System;
using System.Windows.Forms;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;

namespace ALLATO.Common
{
    public class TopAndBottomSeparatorsCleanerHelper
    {
        public static void HideTopAndBottmoMostSeparatorsWhenMenuOpened([NotNull]ToolStripMenuItem argMenu)
        {
            if (argMenu == null)
            {
                return;
            }
            argMenu.DropDownOpened += (s, e) => SafeHideTopAndBottomMostSeparators(s as ToolStripMenuItem);
            
            // Search if there are children that need to be cleaned
            if (argMenu.DropDownItems.Count > 0)
            {
                foreach (var item in argMenu.DropDownItems)
                {
                    HideTopAndBottmoMostSeparatorsWhenMenuOpened(item as ToolStripMenuItem);
                }
            }
        }

        public static bool SafeHideTopAndBottomMostSeparators([NotNull]ToolStripMenuItem argParentItem)
        {
            if (argParentItem == null)
            {
                return false;
            }

            try
            {
                HideTopAndBottomMostSeparators(argParentItem);
                return true;
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.TRACETAG_COMMON, $"Separators in Main Menu were not removed correctly. Error: {e}");
                return false;
            }
        }

        /// <summary>
        /// The forward pass stops at the first available item and hides it only if it is a
        /// separator; the backward pass does the same from the end. So at most one separator goes
        /// at each end: Sep, A, Sep hides both separators, while Sep, Sep, A hides only the first.
        /// </summary>
        private static void HideTopAndBottomMostSeparators(ToolStripMenuItem argParentItem)
        {
            // Go through all items
            for (int i = 0; i < argParentItem.DropDownItems.Count; i++)
            {
                if (HideVisibleSeparator(argParentItem.DropDownItems[i]))
                {
                    break;
                }
            }
            for (int i = argParentItem.DropDownItems.Count - 1; i >= 0 ; i--)
            {
                if (HideVisibleSeparator(argParentItem.DropDownItems[i]))
                {
                    break;
                }
            }
        }

        private static bool HideVisibleSeparator([NotNull]ToolStripItem argItemToHide)
        {
            if (argItemToHide.Available)
            {
                // The type test is exact, so a class derived from ToolStripSeparator is not hidden
                // but still ends the search.
                if (argItemToHide.GetType() == typeof(ToolStripSeparator))
                {
                    argItemToHide.Available = false;
                }
                return true;
            }

            return false;
        }
    }
}
