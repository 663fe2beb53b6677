using System.Collections.ObjectModel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The Cover Settings page: one row per element class, edited in place. The ETABS writers read
    /// the same rows through <see cref="CoverSettings.CoverForKey"/>.
    /// </summary>
    public class CoverSettingsViewModel
    {
        public CoverSettingsViewModel(CoverSettings settings)
        {
            Items = settings.Items;
        }

        public ObservableCollection<CoverSetting> Items { get; }
    }
}
