// Stand-in for the company library's progress dialog (Dendrit.Common.UI.Progress): a small
// window with the step text, a bar and a cancel button. After cancel, the next progress report
// throws ProgressAbortException, which ends the running work.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dendrit.Common.Utilities.Progress;

namespace Dendrit.Common.UI.Progress
{
    public class ProgressFactory : IDisposable
    {
        private readonly Window _window;
        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(8) };
        private readonly ProgressBar _bar = new ProgressBar { Height = 16, Margin = new Thickness(8), Maximum = 1 };
        private bool _aborted;

        public ProgressFactory(string title)
        {
            var cancel = new Button { Content = "Abbrechen", Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (s, e) => _aborted = true;
            var panel = new StackPanel();
            panel.Children.Add(_text);
            panel.Children.Add(_bar);
            panel.Children.Add(cancel);
            _window = new Window { Title = title, Content = panel, Width = 400, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            _window.Show();
        }

        public void SetProgress(ProgressEventArgs progress)
        {
            var step = progress;
            while (step.SubProgress != null) step = step.SubProgress;
            _text.Text = step.Message;
            _bar.Value = progress.Total > 0 ? (double)progress.Current / progress.Total : 0;
            _window.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            if (_aborted && progress.CanAbort)
            {
                throw new ProgressAbortException();
            }
        }

        public void Dispose() => _window.Close();
    }
}
