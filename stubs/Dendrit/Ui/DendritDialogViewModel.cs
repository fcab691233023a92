// Stand-in for the company library (Dendrit.Ui.Wpf.ViewModels, Dendrit.Ui.Wpf.Commands): the view
// model of a dialog, with the OK and Cancel commands that ask its DendritDialog to close, and the
// command that runs an action. No WPF types, so view models built on it run without WPF.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Dendrit.Ui.Wpf.Commands;

namespace Dendrit.Ui.Wpf.ViewModels
{
    public class DendritDialogViewModel : INotifyPropertyChanged
    {
        public DendritDialogViewModel()
        {
            OkCommand = new DelegateCommand(Ok);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised with the dialog result the dialog is to close with.</summary>
        public event EventHandler<bool> CloseRequested;

        /// <summary>Closes the dialog as confirmed; overrides check their input first.</summary>
        protected virtual void Ok() => CloseRequested?.Invoke(this, true);

        protected virtual void Cancel() => CloseRequested?.Invoke(this, false);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Dendrit.Ui.Wpf.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>Never raised: the command can always run.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
