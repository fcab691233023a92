/*
 * Code-behind for the id prompt. Clicking the button stores the parsed integer in Id, or 0 for
 * text such as "12a", and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalHydraConnect.Commands
{
    public partial class ShowIdWindow
    {
        public ShowIdWindow()
        {
            InitializeComponent();
        }

        public int Id { get; set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Id = int.TryParse(IdTextBox.Text, out var id) ? id : 0;
            Close();
        }
    }
}
