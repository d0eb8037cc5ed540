using System;
using GalaSoft.MvvmLight.Command;

namespace MelmeFen.ViewModels
{
    /// <summary>
    /// A command over a parameter-taking action: MvvmLight's RelayCommand, keeping its delegates alive
    /// (a lambda's closure is often held by nothing else).
    /// </summary>
    public class DelegateCommand : RelayCommand<object>
    {
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
            : base(execute, canExecute, true)
        {
        }
    }
}
