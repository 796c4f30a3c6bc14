using System;
using Avalonia;
using Velopack;

namespace Cynerel.Launcher;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack handles its install and update hooks here, before any window exists.
        VelopackApp.Build().Run();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
