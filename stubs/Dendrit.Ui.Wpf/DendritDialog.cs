// Stand-in for the company library (Dendrit.Ui.Wpf.Dialogs.DendritDialog): the modal window that
// dialogs derive from. It closes with the result its DendritDialogViewModel asks for through the
// OK and Cancel commands.
using System.Windows;
using Dendrit.Ui.Wpf.ViewModels;

namespace Dendrit.Ui.Wpf.Dialogs
{
    public class DendritDialog : Window
    {
        public DendritDialog()
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContextChanged += (_, e) =>
            {
                if (e.OldValue is DendritDialogViewModel oldViewModel)
                {
                    oldViewModel.CloseRequested -= OnCloseRequested;
                }

                if (e.NewValue is DendritDialogViewModel newViewModel)
                {
                    newViewModel.CloseRequested += OnCloseRequested;
                }
            };
        }

        private void OnCloseRequested(object sender, bool result) => DialogResult = result;
    }
}
