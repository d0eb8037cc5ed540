using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MelmeFen.Utils
{
    /// <summary>
    /// An observable collection whose changes inside <see cref="BeginBulkOperation"/> raise no
    /// per-item notification; ending the operation raises one Reset.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        private int _bulkDepth;
        private bool _changedDuringBulk;

        public BulkObservableCollection()
        {
        }

        public BulkObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public IDisposable BeginBulkOperation()
        {
            _bulkDepth++;
            return new BulkOperation(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_bulkDepth > 0)
            {
                _changedDuringBulk = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_bulkDepth > 0)
                return;
            base.OnPropertyChanged(e);
        }

        private void EndBulkOperation()
        {
            if (--_bulkDepth > 0 || !_changedDuringBulk)
                return;
            _changedDuringBulk = false;
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private sealed class BulkOperation : IDisposable
        {
            private BulkObservableCollection<T> _owner;

            public BulkOperation(BulkObservableCollection<T> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                _owner?.EndBulkOperation();
                _owner = null;
            }
        }
    }
}
