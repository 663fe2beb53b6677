/*
 * Holds a preset name and six fixity flags for a bindable page. Every setter raises
 * PropertyChanged with its own property name, even when the value is unchanged. SelectedPreset and
 * the flags are not kept in step here; the defaults match "Fixed", with all six flags true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Settings for the optional Base Restraints page.
    /// <see cref="SelectedPreset"/>: "Custom" or a BaseRestraintPresets name.
    /// </summary>
    public class BaseRestraintSettings : INotifyPropertyChanged
    {
        private string _preset = "Fixed";
        private bool _ux = true;
        private bool _uy = true;
        private bool _uz = true;
        private bool _rx = true;
        private bool _ry = true;
        private bool _rz = true;

        public string SelectedPreset
        {
            get => _preset;
            set { _preset = value; OnPropertyChanged(); }
        }

        public bool UX { get => _ux; set { _ux = value; OnPropertyChanged(); } }
        public bool UY { get => _uy; set { _uy = value; OnPropertyChanged(); } }
        public bool UZ { get => _uz; set { _uz = value; OnPropertyChanged(); } }
        public bool RX { get => _rx; set { _rx = value; OnPropertyChanged(); } }
        public bool RY { get => _ry; set { _ry = value; OnPropertyChanged(); } }
        public bool RZ { get => _rz; set { _rz = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills n with the calling property's name, so each setter reports itself
        /// without passing a string.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
