/*
 * Holds one beam-column modelling choice, defaulting to CenterToCenter, and notifies listeners
 * only when it actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorleVan.Builder.Models
{
    public class BeamColumnModelingSettings : INotifyPropertyChanged
    {
        private BeamColumnModelingMethod _method = BeamColumnModelingMethod.CenterToCenter;

        public BeamColumnModelingMethod Method
        {
            get => _method;
            set
            {
                // Equal assignments return early, so bindings see no redundant change events.
                if (_method == value) return;
                _method = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
