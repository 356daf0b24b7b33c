using System;
using System.Windows.Input;

namespace AcCloudFilesDialog.Base;

/// <summary>
/// A command that runs an action; it can always run.
/// </summary>
public class RelayCommand : ICommand
{
	private readonly Action _Execute;

	public RelayCommand(Action execute)
	{
		_Execute = execute;
	}

	public event EventHandler CanExecuteChanged
	{
		add { }
		remove { }
	}

	public bool CanExecute(object parameter) => true;

	public void Execute(object parameter) => _Execute();
}
