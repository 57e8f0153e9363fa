/*
 * Window that shows the message passed to its constructor in txtMessage.
 */
using System.Windows;
using System.Windows.Controls;

namespace LicenseUserSide
{
    /// <summary>
    /// Логика взаимодействия для FormMessageWindow.xaml
    /// </summary>
    public partial class FormMessageWindow : Window
    {
        public FormMessageWindow(string message)
        {
            InitializeComponent();

            txtMessage.Text = message;
        }
    }
}
