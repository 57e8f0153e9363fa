/*
 * A user control that re-raises a click through its own Click event, passing the original sender
 * and arguments unchanged.
 */
using System.Windows.Controls;
using System.Windows;
using MatrixView;
namespace PluginSet
{
    public partial class MCButton : UserControl
    {
        public delegate void ClickDelegate(object sender, RoutedEventArgs e);
        public event ClickDelegate Click;
        public MCButton()
        {
            InitializeComponent();
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers, the click is dropped without error.
            Click?.Invoke(sender, e);
        }
    }
}
