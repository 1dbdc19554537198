using ALLATO.Core.UndoSupport.Grouping;

namespace ALLATO.Core.UndoSupport
{
    /// <summary>
    /// The grouping scope of <see cref="NoUndoManager"/>: nothing is gathered, so its count stays 0
    /// and ending it does nothing.
    /// </summary>
    internal sealed class NoopGroupingScope : IGroupingScope, IGroupingActionCounter
    {
        public static readonly NoopGroupingScope Instance = new NoopGroupingScope();

        private NoopGroupingScope()
        {
        }

        public int Count => 0;

        public IGroupingActionCounter GroupingActionCount => this;

        public void EndScope()
        {
        }

        public void Dispose()
        {
        }
    }
}
