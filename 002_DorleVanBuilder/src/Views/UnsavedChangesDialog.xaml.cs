/*
 * Modal prompt for unsaved changes. Ask creates the dialog, shows the Apply button only when the
 * caller allows it, sets the owner and blocks in ShowDialog. It then returns the choice that the
 * clicked button's handler stored just before closing the window.
 */
using System.Windows;

namespace DorleVan.Builder.Views
{
    public partial class UnsavedChangesDialog : Window
    {
        /// <summary>
        /// Closing the window without a button leaves this at default(UnsavedChangesResult), the
        /// member whose value is zero.
        /// </summary>
        private UnsavedChangesResult _result;

        public UnsavedChangesDialog()
        {
            InitializeComponent();
        }

      
        // ================================================================
        // STATIC HELPER
        // ================================================================

        /// <summary>
        /// Shows the dialog and returns which action the user chose.
        /// </summary>
        public static UnsavedChangesResult Ask(
            Window? owner,
            bool allowApply = false)
        {
            var dlg = new UnsavedChangesDialog();

            // The Apply option is shown only when the caller allows it.
            if (allowApply)
                dlg.ApplyBtn.Visibility = System.Windows.Visibility.Visible;

            // An owned dialog stays above its owner window.
            if (owner is not null && !ReferenceEquals(owner, dlg))
                dlg.Owner = owner;

            // ShowDialog returns only after a handler calls Close, so _result already holds the
            // choice.
            dlg.ShowDialog();
            return dlg._result;
        }

        // ================================================================
        // BUTTON HANDLERS
        // ================================================================

        private void Stay_Click(object sender, RoutedEventArgs e)
        {
            _result = UnsavedChangesResult.Stay;
            Close();
        }

        private void DiscardAndLeave_Click(object sender, RoutedEventArgs e)
        {
            _result = UnsavedChangesResult.DiscardAndLeave;
            Close();
        }

        private void ApplyAndLeave_Click(object sender, RoutedEventArgs e)
        {
            _result = UnsavedChangesResult.ApplyAndLeave;
            Close();
        }
    }
}
