using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Telvonex.UI.Mvvm.ConcurrentObservableCollection
{
    /// <summary>
    /// An observable list that may be changed from any thread: each change is made, one at a
    /// time, on the synchronization context (the UI thread) the list was created on, so its
    /// notifications are raised there.
    /// </summary>
    public class ConcurrentObservableCollection<T> : ObservableCollection<T>, IConcurrentObservableCollection<T>
    {
        private readonly object syncRoot = new object();

        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected override void InsertItem(int index, T item)
        {
            Change(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Change(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Change(() => base.RemoveItem(index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Change(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Change(() => base.ClearItems());
        }

        private void Change(Action change)
        {
            if (context == null)
            {
                ChangeLocked(change);
            }
            else
            {
                context.Send(state => ChangeLocked(change), null);
            }
        }

        private void ChangeLocked(Action change)
        {
            lock (syncRoot)
            {
                change();
            }
        }
    }
}
