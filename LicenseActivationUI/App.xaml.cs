using System.Windows;

namespace LicenseActivationUI;

public partial class App : Application {
}
