using System.Windows;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Views;

namespace DorleVan.Builder;

/// <summary>
/// The program's start. The account check is switched on before the window loads, since the shell
/// starts it when it is loaded. The window declares its view model, so its constructor wires the
/// view model's requests. The ETABS session recovery is best effort and is left to run once the
/// window is shown.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        AccountSessionVerifier.EnableStartupCheck();
        MainWindow = new BuilderWindow();
        MainWindow.Show();
        _ = EtabsSessionStartupRecovery.RunAsync();
    }
}
