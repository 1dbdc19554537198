/*
 * Standard observable collection that is also typed as IReadOnlyObservableCollection and adds no
 * members.
 */
using System.Collections.ObjectModel;

namespace ALLATO.Framework.Collections
{
    public class ReadOnlyCompatibleObservableCollection<T> : ObservableCollection<T>, IReadOnlyObservableCollection<T>
    {
    }
}
