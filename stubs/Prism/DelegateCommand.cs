// Stand-in for Prism.Commands.DelegateCommand from Prism.Core, which no registry here serves.
// It holds only what this repository calls: a command made from an Action, so that a Button's
// Command runs the action. It is always executable.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _executeMethod();
    }
}
