/*
 * Code-behind for a Revit mapping settings control with a selectable sub-tab (default
 * ModelFamilies), a window-hosted flag and a command. Two handlers hold its logic. One blocks
 * edits to the Revit type column on model-family rows that are locked. The other appends a {key}
 * placeholder to the selected convention's naming pattern when a parameter button is clicked. Both
 * work on data from the DataContext, a RevitMappingViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

public partial class RevitMappingView : UserControl
{
    public static readonly DependencyProperty SubTabProperty =
        DependencyProperty.Register(nameof(SubTab), typeof(RevitMappingSubTab), typeof(RevitMappingView),
            new PropertyMetadata(RevitMappingSubTab.ModelFamilies));

    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(RevitMappingView),
            new PropertyMetadata(false));

    public RevitMappingSubTab SubTab
    {
        get => (RevitMappingSubTab)GetValue(SubTabProperty);
        set => SetValue(SubTabProperty, value);
    }

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(System.Windows.Input.ICommand),
            typeof(RevitMappingView),
            new PropertyMetadata(null));

    public System.Windows.Input.ICommand OpenLegacyCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public RevitMappingView() => InitializeComponent();

    /// <summary>
    /// Being static and instance-free, this check can run without a view. It returns true only for
    /// the Revit type column on a RevitModelFamilyMapping whose IsRevitTypeLocked is true. For
    /// example, the locked row in that column gives true, while another column, an unlocked row or
    /// any other item gives false.
    /// </summary>
    public static bool ShouldCancelRevitTypeEdit(bool isTheRevitTypeColumn, object? rowItem)
    {
        if (!isTheRevitTypeColumn) return false;
        return rowItem is Models.RevitModelFamilyMapping { IsRevitTypeLocked: true };
    }

    private void ModelFamilies_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // The item comes from the row's Item and falls back to the row's DataContext; a missing
        // row gives null, so the edit is not cancelled.
        var item = e.Row?.Item ?? (e.Row as FrameworkElement)?.DataContext;
        if (ShouldCancelRevitTypeEdit(e.Column == RevitTypeColumn, item))
            e.Cancel = true;
    }

    private void InsertParameter_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ViewModels.RevitMappingViewModel vm) return;
        // With no DataContext of the expected type, or no selected convention, the click changes
        // nothing.
        if (vm.SelectedConvention == null) return;
        // The button's Content is the parameter key; content that is not a string fails the cast.
        // For example, Content "Level" turns a pattern "Beam_" into "Beam_{Level}".
        var key = (string)((Button)sender).Content!;
        vm.SelectedConvention.NamingConvention += "{" + key + "}";
    }
}
