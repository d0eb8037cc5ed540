// Stand-in for the HwndExtensions library: the scope that keeps the adornments of the hosted
// windows below it placed over them while the layout moves, and closes them when disposed.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HwndExtensions.Host;

namespace HwndExtensions.Adorner
{
    public class HwndAdornerManager : Decorator, IDisposable
    {
        private readonly List<HwndHostPresenter> _presenters = new List<HwndHostPresenter>();
        private bool _disposed;

        public HwndAdornerManager()
        {
            LayoutUpdated += OnLayoutUpdated;
        }

        internal void Register(HwndHostPresenter presenter)
        {
            if (!_disposed && !_presenters.Contains(presenter))
                _presenters.Add(presenter);
        }

        internal void Unregister(HwndHostPresenter presenter)
        {
            _presenters.Remove(presenter);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            foreach (var presenter in _presenters.ToArray())
                presenter.UpdateAdornment();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            LayoutUpdated -= OnLayoutUpdated;
            foreach (var presenter in _presenters.ToArray())
                presenter.CloseAdornment();
            _presenters.Clear();
        }
    }
}
