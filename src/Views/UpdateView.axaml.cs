using Avalonia.Controls;

namespace Cynerel.Launcher.Views;

public partial class UpdateView : UserControl
{
    public UpdateView() => InitializeComponent();
}
