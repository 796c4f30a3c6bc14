using Avalonia.Controls;

namespace Cynerel.Launcher.Views;

public partial class AddonsView : UserControl
{
    public AddonsView() => InitializeComponent();
}
