/*
 * Exposes a bindable close command; executing it raises Close, which MainWindow's Loaded handler
 * points at its Closing method when this view model is the DataContext.
 */
using ClickAndShareWebView.Interface;
using Prism.Commands;
using System;

namespace ClickAndShareWebView.ViewModel
{
    public class HeaderViewModel : ICloseWindows
    {
        #region ICommand Commands

        private DelegateCommand _closeCommand;

        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(CloseWindow);

        private void CloseWindow()
        {
            // With no handler attached, nothing happens.
            Close?.Invoke();
        }

        public Action? Close { get; set; }

        #endregion
    }
}
