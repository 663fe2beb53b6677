/*
 * Window with one button handler that closes it.
 */
using System.Windows;

namespace DorleVan.Builder.Views;

public partial class UsageLoadPatternMappingWindow : Window
{
    public UsageLoadPatternMappingWindow()
    {
        InitializeComponent();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
