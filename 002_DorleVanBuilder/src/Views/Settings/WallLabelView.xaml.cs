/*
 * Edits wall label naming settings. BeginSession copies a settings object into text boxes and
 * three sequence-type combos. Each later text or selection change builds a temporary settings
 * object from the controls to refresh the core-wall or shear-wall label preview. Save writes the
 * built values back onto the object given to BeginSession and then calls the host's close
 * callback. Cancel only calls the callback.
 */
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views.Settings;

public partial class WallLabelView : UserControl
{
    /// <summary>
    /// Holds the object passed to BeginSession, which Save changes in place. It is null until a
    /// session begins, and in that case Save only closes.
    /// </summary>
    private WallLabelNamingSettings? _naming;
    /// <summary>
    /// Starts true so that change handlers raised while the controls are being filled skip their
    /// preview updates.
    /// </summary>
    private bool _initializing = true;

    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(WallLabelView), new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    public WallLabelView()
    {
        InitializeComponent();

        // Every combo gets the same items in the same order, so SelectComboItem can match stored
        // values against any of them.
        foreach (var seqType in WallLabelNamingSettings.SequenceTypes)
        {
            CoreSequenceTypeCombo.Items.Add(new ComboBoxItem { Content = seqType });
            CoreWallSequenceTypeCombo.Items.Add(new ComboBoxItem { Content = seqType });
            ShearWallSequenceTypeCombo.Items.Add(new ComboBoxItem { Content = seqType });
        }
    }

    public void BeginSession(WallLabelNamingSettings naming)
    {
        _naming = naming;
        _initializing = true;

        // A null argument falls back to default settings for display only. Because _naming stays
        // null, Save then writes nothing.
        var settings = naming ?? new WallLabelNamingSettings();
        CoreNamePrefixBox.Text = settings.CoreNamePrefix;
        CoreWallSeparatorBox.Text = settings.CoreWallSeparator;
        CoreWallNamePrefixBox.Text = settings.CoreWallNamePrefix;
        ShearWallNamePrefixBox.Text = settings.ShearWallNamePrefix;

        SelectComboItem(CoreSequenceTypeCombo, settings.CoreSequenceType);
        SelectComboItem(CoreWallSequenceTypeCombo, settings.CoreWallSequenceType);
        SelectComboItem(ShearWallSequenceTypeCombo, settings.ShearWallSequenceType);

        // Cleared before the preview calls, which would otherwise return early.
        _initializing = false;
        UpdateCoreWallPreview();
        UpdateShearWallPreview();
    }

    /// <summary>
    /// Selects the item whose content exactly equals the value. A value not among SequenceTypes
    /// selects the first item instead.
    /// </summary>
    private static void SelectComboItem(ComboBox combo, string content)
    {
        foreach (var item in combo.Items)
        {
            if (item is ComboBoxItem cbi && (string)cbi.Content == content)
            {
                combo.SelectedItem = cbi;
                return;
            }
        }

        if (combo.Items.Count > 0)
            combo.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns "Numbers" when nothing is selected or the selected content is not a string.
    /// </summary>
    private static string SelectedText(ComboBox combo)
    {
        if (combo.SelectedItem is ComboBoxItem cbi && cbi.Content is string text) return text;
        return "Numbers";
    }

    /// <summary>
    /// Null text becomes an empty string, so the built prefixes and separator are never null.
    /// </summary>
    private WallLabelNamingSettings BuildSettingsFromControls() => new()
    {
        CoreNamePrefix = CoreNamePrefixBox.Text ?? "",
        CoreSequenceType = SelectedText(CoreSequenceTypeCombo),
        CoreWallSeparator = CoreWallSeparatorBox.Text ?? "",
        CoreWallNamePrefix = CoreWallNamePrefixBox.Text ?? "",
        CoreWallSequenceType = SelectedText(CoreWallSequenceTypeCombo),
        ShearWallNamePrefix = ShearWallNamePrefixBox.Text ?? "",
        ShearWallSequenceType = SelectedText(ShearWallSequenceTypeCombo),
    };

    private void UpdateCoreWallPreview()
    {
        // Also skipped while the preview element does not exist yet.
        if (_initializing || CoreWallPreviewText == null)
            return;

        var settings = BuildSettingsFromControls();
        // Shows a sample label for the arguments 1, 1.
        CoreWallPreviewText.Text = settings.FormatCoreWallLabel(1, 1);
    }

    private void UpdateShearWallPreview()
    {
        if (_initializing || ShearWallPreviewText == null)
            return;

        var settings = BuildSettingsFromControls();
        ShearWallPreviewText.Text = settings.FormatShearWallLabel(1);
    }

    private void CoreWallField_Changed(object sender, TextChangedEventArgs e) => UpdateCoreWallPreview();

    private void CoreWallField_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateCoreWallPreview();

    private void ShearWallField_Changed(object sender, TextChangedEventArgs e) => UpdateShearWallPreview();

    private void ShearWallField_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateShearWallPreview();

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (_naming != null)
        {
            // Copied field by field, so the caller's instance keeps its identity and anything
            // holding a reference to it sees the new values.
            var built = BuildSettingsFromControls();
            _naming.CoreNamePrefix = built.CoreNamePrefix;
            _naming.CoreSequenceType = built.CoreSequenceType;
            _naming.CoreWallSeparator = built.CoreWallSeparator;
            _naming.CoreWallNamePrefix = built.CoreWallNamePrefix;
            _naming.CoreWallSequenceType = built.CoreWallSequenceType;
            _naming.ShearWallNamePrefix = built.ShearWallNamePrefix;
            _naming.ShearWallSequenceType = built.ShearWallSequenceType;
        }

        CloseAction?.Invoke();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
