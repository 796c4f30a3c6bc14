using Avalonia.Controls;

namespace Cynerel.Launcher.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
