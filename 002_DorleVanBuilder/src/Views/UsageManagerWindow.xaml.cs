using System.Windows;

namespace DorleVan.Builder.Views;

public partial class UsageManagerWindow : Window
{
    public UsageManagerWindow()
    {
        InitializeComponent();
        // The hosted page closes this window by calling CloseAction.
        PageHost.CloseAction = Close;
    }
}
