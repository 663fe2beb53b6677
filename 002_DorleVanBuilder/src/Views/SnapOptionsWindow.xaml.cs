/*
 * Edits a `SnapOptions` instance bound as DataContext, and optionally toggles CAD snapping on a
 * `CadReferenceState`. The CAD toggle writes straight into that state as soon as it changes,
 * instead of waiting for the dialog to close.
 */
using System.Windows;
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Views
{
    public partial class SnapOptionsWindow : Window
    {
        private readonly CadReferenceState? _cadState;

        public SnapOptionsWindow(SnapOptions opts, CadReferenceState? cadState = null)
        {
            InitializeComponent();
            DataContext = opts;
            _cadState   = cadState;

            // The CAD controls are shown only when a state is passed in and it reports a loaded
            // reference.
            bool cadLoaded = cadState is { IsLoaded: true };
            CadGroupHeader.Visibility  = cadLoaded ? Visibility.Visible : Visibility.Collapsed;
            SnapToCadOption.Visibility = cadLoaded ? Visibility.Visible : Visibility.Collapsed;
            SnapToCadOption.IsChecked  = cadState?.IsSnapEnabled ?? false;
        }

        private void SnapToCad_Toggled(object sender, RoutedEventArgs e)
        {
            if (_cadState is not null)
                _cadState.IsSnapEnabled = SnapToCadOption.IsChecked == true;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // This cast relies on the constructor having set DataContext to a `SnapOptions`.
            var opts = (SnapOptions)DataContext;
            opts.SetAll(true);
        }

        private void DeselectAll_Click(object sender, RoutedEventArgs e)
        {
            var opts = (SnapOptions)DataContext;
            opts.SetAll(false);
        }
    }
}
