/*
 * These are null-tolerant wrappers around the three grouping-scope methods of
 * IGroupingUndoManager. When the manager is null, or its method returns null, callers get the
 * shared no-op scope instead, so a using block around edits works even without an undo manager.
 */
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core;

public static class SafeGroupingExtensions
{
    public static IGroupingScope UndoGroupingKeepAllScopeSafe(this IGroupingUndoManager argManager, string argName) =>
        argManager?.UndoGroupingKeepAllScope(argName)
     ?? NoopGroupingScope.Instance;

    public static IGroupingScope UndoGroupingKeepFirstActionOnlyScopeSafe(this IGroupingUndoManager argManager, string argName) =>
        argManager?.UndoGroupingKeepFirstActionOnlyScope(argName)
     ?? NoopGroupingScope.Instance;
    public static IGroupingScope UndoGroupingKeepLastActionOnlyScopeSafe(this IGroupingUndoManager argManager, string argName) =>
        argManager?.UndoGroupingKeepLastActionOnlyScope(argName)
     ?? NoopGroupingScope.Instance;
}
