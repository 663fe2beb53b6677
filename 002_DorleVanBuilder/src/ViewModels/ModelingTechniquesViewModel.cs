using System.ComponentModel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The beam-column modelling technique page: two radio choices over the project's
    /// <see cref="BeamColumnModelingSettings.Method"/>, written at once.
    /// </summary>
    public class ModelingTechniquesViewModel : INotifyPropertyChanged
    {
        private readonly BeamColumnModelingSettings _settings;

        public ModelingTechniquesViewModel(BeamColumnModelingSettings settings)
        {
            _settings = settings;
        }

        /// <summary>A false value is ignored: the radio button being unchecked does not choose.</summary>
        public bool IsCenterToCenter
        {
            get => _settings.Method == BeamColumnModelingMethod.CenterToCenter;
            set { if (value) SetMethod(BeamColumnModelingMethod.CenterToCenter); }
        }

        public bool IsAsDrawn
        {
            get => _settings.Method == BeamColumnModelingMethod.AsDrawn;
            set { if (value) SetMethod(BeamColumnModelingMethod.AsDrawn); }
        }

        private void SetMethod(BeamColumnModelingMethod method)
        {
            _settings.Method = method;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCenterToCenter)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAsDrawn)));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
