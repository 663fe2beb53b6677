/*
 * Code-behind for a combined seismic and wind settings control with a seismic section and a wind
 * section. Two dependency properties, the window-hosted flag and the sub-tab, share one change
 * callback that recomputes which sections are visible. The Loaded handler runs the same update
 * once, so the default values, which fire no callback, still set the initial visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

/// <summary>Seismic + Wind combined parameters — content switches by sub-tab.</summary>
public partial class SeismicWindView : UserControl
{
    /// <summary>
    /// A change to either the hosting flag or the sub-tab calls OnSectionStateChanged, so
    /// visibility follows both.
    /// </summary>
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(SeismicWindView),
            new PropertyMetadata(false, OnSectionStateChanged));

    public static readonly DependencyProperty SubTabProperty =
        DependencyProperty.Register(nameof(SubTab), typeof(SeismicWindSubTab), typeof(SeismicWindView),
            new PropertyMetadata(SeismicWindSubTab.Seismic, OnSectionStateChanged));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public SeismicWindSubTab SubTab
    {
        get => (SeismicWindSubTab)GetValue(SubTabProperty);
        set => SetValue(SubTabProperty, value);
    }

    public Action? CloseAction { get; set; }

    public SeismicWindView()
    {
        InitializeComponent();
        // Default property values raise no change callback, so without this Loaded update the
        // sections would keep whatever visibility the markup gives them until a property changes.
        Loaded += (_, _) => UpdateSectionVisibility();
    }

    private static void OnSectionStateChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((SeismicWindView)d).UpdateSectionVisibility();

    private void UpdateSectionVisibility()
    {
        // The callback can run before the named sections exist, for example if a property is set
        // during construction; this guard skips the update until they do.
        if (SeismicSection == null || WindSection == null)
            return;

        // Window-hosted: show both. Otherwise: one section per sub-tab.
        var showSeismic = IsWindowHosted
                          || SubTab == SeismicWindSubTab.Seismic;
        // For example, if the control is not window-hosted and SubTab is Wind, the seismic section
        // collapses and the wind section shows. If the control is window-hosted, both sections
        // show whatever the sub-tab is.
        var showWind = IsWindowHosted
                       || SubTab == SeismicWindSubTab.Wind;

        SeismicSection.Visibility = showSeismic ? Visibility.Visible : Visibility.Collapsed;
        WindSection.Visibility = showWind ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
