/*
 * Page code-behind that loads its XAML layout and answers one button click with an informational
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Shell.Pages
{
    public partial class ProjectDefinitionPage : UserControl
    {
        public ProjectDefinitionPage()
        {
            InitializeComponent();
        }

        private void ProjectBasePointDashboard_Click(object sender, RoutedEventArgs e)
        {
            // Only a notice is shown; no project settings are read or changed here.
            DorleVanDialog.Show("Project Base Point settings will be available in a future update.",
                "Project Base Point", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
