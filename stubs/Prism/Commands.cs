// Stands in for Prism's Prism.Commands, which NuGet does not serve here: only what the project calls.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
	/// <summary>
	/// A command made from an action; it can always execute.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action _executeMethod;

		public DelegateCommand(Action executeMethod)
		{
			_executeMethod = executeMethod;
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_executeMethod();
		}
	}
}
