using System.Collections.Generic;
using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dialog host for <see cref="Settings.MassSourceView"/>: the page edits staged copies, writes them
    /// into the settings on OK and closes this window on OK or Cancel.
    /// </summary>
    public partial class MassSourceWindow : Window
    {
        /// <param name="settings">The settings this dialog edits.</param>
        /// <param name="patterns">The load pattern names offered by the page.</param>
        public MassSourceWindow(MassSourceSettings settings, IReadOnlyList<string> patterns)
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            PageHost.BeginSession(settings, patterns);
        }
    }
}
