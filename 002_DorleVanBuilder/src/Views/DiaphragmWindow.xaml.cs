using System.Collections.Generic;
using System.Windows;
using DorleVan.Builder.Models;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dialog host for the diaphragm settings page (<see cref="DiaphragmView"/>).
    /// The page starts its session with the given settings and story names and closes this window.
    /// </summary>
    public partial class DiaphragmWindow : Window
    {
        /// <param name="settings">The diaphragm settings this dialog edits.</param>
        /// <param name="storyNames">The story names offered by the page.</param>
        public DiaphragmWindow(DiaphragmSettings settings, IReadOnlyList<string> storyNames)
        {
            InitializeComponent();
            // Set before the session begins, so the page already has a way to close this window
            // from the moment it starts.
            PageHost.CloseAction = Close;
            PageHost.BeginSession(settings, storyNames);
        }

    }
}
