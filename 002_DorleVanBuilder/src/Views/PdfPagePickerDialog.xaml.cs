using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>Asks which page of a multi-page PDF to use as the plan background.</summary>
    public partial class PdfPagePickerDialog : Window
    {
        /// <summary>The chosen page, zero-based.</summary>
        public int PageIndex { get; private set; }

        public PdfPagePickerDialog(int pageCount)
        {
            InitializeComponent();
            PromptText.Text = $"The PDF has {pageCount} pages. Use page:";
            for (int i = 1; i <= pageCount; i++)
                PageCombo.Items.Add($"Page {i}");
            PageCombo.SelectedIndex = 0;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            PageIndex = PageCombo.SelectedIndex;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
