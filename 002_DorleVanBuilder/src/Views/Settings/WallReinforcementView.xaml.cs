/*
 * Code-behind for a wall reinforcement settings control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views.Settings;

public partial class WallReinforcementView : UserControl
{
    public WallReinforcementView()
    {
        InitializeComponent();
    }
}
