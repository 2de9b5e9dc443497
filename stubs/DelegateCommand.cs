// Stand-in for Prism.Core's Prism.Commands.DelegateCommand, which the package registry here does
// not serve: it runs an Action, and is an ICommand so that WPF bindings can run it.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
	public class DelegateCommand : ICommand
	{
		readonly Action action;

		public DelegateCommand(Action action) => this.action = action;

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute() => action();

		void ICommand.Execute(object parameter) => Execute();
	}
}
