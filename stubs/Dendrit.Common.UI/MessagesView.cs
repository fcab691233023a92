// Stand-in for the company library's messages view (Dendrit.Ui.Messages): a list of messages,
// each with its severity, text and a button per quick fix that can mend it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dendrit.Ui.Messages.QuickFixes;
using Dendrit.Utils.Common.Messages;

namespace Dendrit.Ui.Messages
{
    public class MessagesView : UserControl
    {
        private readonly StackPanel _list = new StackPanel();
        private IEnumerable<Message> _messages = Enumerable.Empty<Message>();

        public MessagesView()
        {
            Content = new ScrollViewer { Content = _list };
        }

        public QuickFixFactory QuickFixFactory { get; set; }

        public IEnumerable<Message> Messages
        {
            get => _messages;
            set
            {
                _messages = value ?? Enumerable.Empty<Message>();
                Refresh();
            }
        }

        private void Refresh()
        {
            _list.Children.Clear();
            foreach (var message in _messages)
            {
                var row = new DockPanel { Margin = new Thickness(4) };
                foreach (var quickFix in QuickFixFactory?.CreateQuickFixes(message) ?? Enumerable.Empty<QuickFix>())
                {
                    var button = new Button { Content = quickFix.Title, Margin = new Thickness(4, 0, 0, 0) };
                    button.Click += (s, e) => quickFix.Fix(message);
                    DockPanel.SetDock(button, Dock.Right);
                    row.Children.Add(button);
                }

                row.Children.Add(new TextBlock { Text = $"{message.Severity}: {message.Text}", TextWrapping = TextWrapping.Wrap });
                _list.Children.Add(row);
            }
        }
    }
}
