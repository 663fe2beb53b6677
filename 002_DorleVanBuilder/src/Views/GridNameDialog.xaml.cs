/*
 * Prompts for a grid name that must be non-empty after trimming and must not already be in the
 * caller's set. Enter and the OK button both run TryCommit, while Escape and Cancel set
 * DialogResult to false, which closes the modal dialog. GridName is set only on a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DorleVan.Builder.Views
{
    public partial class GridNameDialog : Window
    {
        public string GridName { get; private set; } = "";
        /// <summary>
        /// Lookups use the comparer of the set the caller passed in, so that set decides whether
        /// case matters.
        /// </summary>
        private readonly HashSet<string> _usedNames;

        public GridNameDialog(HashSet<string> usedNames, string suggestedName = null)
        {
            InitializeComponent();
            _usedNames = usedNames;

            if (!string.IsNullOrEmpty(suggestedName))
                NameBox.Text = suggestedName;

            // Once the window is loaded, a suggested name is selected in full so that typing
            // replaces it.
            Loaded += (_, _) =>
            {
                if (NameBox.Text.Length > 0) NameBox.SelectAll();
                NameBox.Focus();
            };
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e) => TryCommit();
        private void CancelBtn_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void NameBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) TryCommit();
            else if (e.Key == Key.Escape) DialogResult = false;
        }

        private void TryCommit()
        {
            // The name is checked and stored in trimmed form, so "  A " becomes "A".
            string name = NameBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                DorleVanDialog.Show(this, "Please enter a name.", "Name Required",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_usedNames.Contains(name))
            {
                DorleVanDialog.Show(this, $"'{name}' is already used. Choose a different name.",
                    "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            GridName = name;
            DialogResult = true;
        }
    }
}
