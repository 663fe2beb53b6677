/*
 * A modal dialog for choosing one slab type by name. `SelectedSlabType` holds the first name (or
 * empty when there are no types) from the moment the dialog is constructed, and OK refreshes it
 * from the current combo selection.
 */
using System.Collections.Generic;
using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class SlabTypeDialog : Window
    {
        public string SelectedSlabType { get; private set; } = string.Empty;

        public SlabTypeDialog(IEnumerable<SlabTypeDefinition> slabTypes)
        {
            InitializeComponent();
            foreach (var st in slabTypes)
                SlabTypeComboBox.Items.Add(st.Name);
            if (SlabTypeComboBox.Items.Count > 0)
                SlabTypeComboBox.SelectedIndex = 0;
            SelectedSlabType = SlabTypeComboBox.SelectedItem?.ToString() ?? string.Empty;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            SelectedSlabType = SlabTypeComboBox.SelectedItem?.ToString() ?? string.Empty;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
