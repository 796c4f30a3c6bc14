/*
 * Window code-behind whose constructor loads the layout defined in its markup through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Cynerel.Launcher.Views;

public partial class UpdateCheckWindow : Window
{
    public UpdateCheckWindow()
    {
        InitializeComponent();
    }
}
