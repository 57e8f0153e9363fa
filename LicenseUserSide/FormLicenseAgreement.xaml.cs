/*
 * License agreement window: checking the agree box enables the activation button and unchecking
 * disables it, and clicking the button opens the license file loader.
 */
using System.Windows;
using System.Windows.Controls;

namespace LicenseUserSide
{
    /// <summary>
    /// Логика взаимодействия для FormLicenseAgreement.xaml
    /// </summary>
    public partial class FormLicenseAgreement : Window
    {
        public FormLicenseAgreement()
        {
            InitializeComponent();
        }

        private void Event__Checked__Checkbox_Agree(object sender, RoutedEventArgs args)
        {
            btn_ProgramActivation.IsEnabled = true;
        }

        private void Event_Unchecked__Checkbox_Agree(object sender, RoutedEventArgs args)
        {
            btn_ProgramActivation.IsEnabled = false;
        }

        private void Event__Click__Button_ProgramActivation(object sender, RoutedEventArgs args)
        {
            // Show is non-modal, so this window closes right away while the loader stays open.
            FormLicenseFileLoader formLicenceFileLoader = new FormLicenseFileLoader("AppMatrix");
            formLicenceFileLoader.Show();
            Close();
        }
    }
}
