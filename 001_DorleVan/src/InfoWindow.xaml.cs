/*
 * Shows the app version in an about-style window, setting the text and theme only after
 * InitializeComponent has created the controls.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{ /// <summary>
  /// Interaction logic for InfoWindow.xaml
  /// </summary>
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
            VersionText.Text = AppStringCatalog.InfoVersionPrefix + AppBuildInfo.UserFacing;
            ThemeManager.ApplyTheme(this, ThemeManager.CurrentTheme);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
