/*
 * Hides runs of adjacent menu entries of one exact type each time a drop-down opens.
 * CleanDuplicatesWhenMenuOpened subscribes a handler to the menu and, recursively, to every
 * descendant ToolStripMenuItem. The handler calls SafeHideDuplicateItems, which runs the scan and
 * logs errors instead of throwing. Calling it twice on one menu subscribes twice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;
using System.Windows.Forms;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;

namespace ALLATO.Common
{
    /// <summary>
    /// Class that cleans duplicate separators in context menu items
    /// </summary>
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "We need to remove all duplicates in search")]
    public class ToolStripItemCollectionDuplicateCleaner
    {
        /// <summary>
        /// Call to hide duplicates when context menu is opened
        /// </summary>
        public static void CleanDuplicatesWhenMenuOpened([NotNull]ToolStripMenuItem argMenu, [NotNull]Type argType)
        {
            
            if (argMenu == null || argType == null)
            {
                return;
            }
            argMenu.DropDownOpened += (s, e) => SafeHideDuplicateItems(s as ToolStripMenuItem, argType);
            
            // Search if there are children that need to be cleaned
            if (argMenu.DropDownItems.Count > 0)
            {
                foreach (var item in argMenu.DropDownItems)
                {
                    // Children that are not ToolStripMenuItem become null here, and the null check
                    // above ends that branch.
                    CleanDuplicatesWhenMenuOpened(item as ToolStripMenuItem, argType);
                }
            }
        }

        /// <summary>
        /// An empty drop-down returns false without scanning; any exception from the scan is logged
        /// and reported as false.
        /// </summary>
        public static bool SafeHideDuplicateItems([NotNull]ToolStripMenuItem argMenuItem, [NotNull]Type argType)
        {
            if (argMenuItem?.DropDownItems.Count == 0 || argType == null)
            {
                return false;
            }
            try
            {
                ClearToolStripCollection(argMenuItem, argType);
                return true;
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.TRACETAG_COMMON, $"Separators in Main Menu were not removed correctly. Error: {e}");
                return false;
            }
        }

        private static void ClearToolStripCollection([NotNull]ToolStripMenuItem argMenuHeader, [NotNull]Type argType)
        {
            if (argMenuHeader == null || argType == null)
            {
                return;
            }
            // Tracks whether the last available item was of argType. Unavailable items are skipped
            // without resetting it, so two separators with only hidden entries between them still
            // count as adjacent. For example, Sep, Sep, Item, Sep, Sep, Sep hides the second,
            // fifth and sixth entries. Nothing here makes an item available again.
            bool prevItemVisible = false;

            // Search for duplicates and remove them.
            foreach (var item in argMenuHeader.DropDownItems)
            {
                if (!(item is ToolStripItem itemAsToolStripItem) || itemAsToolStripItem.Available == false)
                {
                    continue;
                }

                if (itemAsToolStripItem.GetType() == argType)
                {
                    if (prevItemVisible)
                    {
                        itemAsToolStripItem.Available = false;
                    }
                    prevItemVisible = true;
                }
                else
                {
                    prevItemVisible = false;
                }
            }
        }
    }
}
