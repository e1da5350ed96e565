using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telvonex.UI.Mvvm.ConcurrentObservableCollection
{
    /// <summary>
    /// An observable list that may be changed from any thread.
    /// </summary>
    public interface IConcurrentObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
