/*
 * Hosts the main window, whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using QLicense;

namespace LicenseActivationUI;

public partial class MainWindow {
    public MainWindow() {
        InitializeComponent();
    }
}
