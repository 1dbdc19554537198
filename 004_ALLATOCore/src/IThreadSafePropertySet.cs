/*
 * A property set with change notifications and a thread-safe deep copy.
 */
using System.ComponentModel;

namespace ALLATO.Core
{
    public interface IThreadSafePropertySet: IPropertySet, INotifyPropertyChanged, INotifyPropertyChanging
    {
        IThreadSafePropertySet CreateDeepCopyThreadSafe();
    }
}
