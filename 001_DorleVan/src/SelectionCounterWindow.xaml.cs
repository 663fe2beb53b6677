/*
 * Small window whose SetCount writes an integer into its CountText field.
 */
using System.Windows;

namespace DorleVan
{
    public partial class SelectionCounterWindow : Window
    {
        public SelectionCounterWindow()
        {
            InitializeComponent();
        }

        public void SetCount(int count)
        {
            CountText.Text = count.ToString();
        }
    }
}
