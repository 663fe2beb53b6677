/*
 * Editable concrete material with a display name, two names for other programs, and five
 * mechanical values. Every setter raises PropertyChanged with its own name on each assignment,
 * changed or not. Id is a new GUID string generated per instance and has no setter. Two materials
 * with equal fields still differ by Id.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorleVan.Builder.Models
{
    public class ConcreteMaterial : INotifyPropertyChanged
    {
        /// <summary>
        /// Copying the fields into a new instance yields a different Id, so Id cannot identify a
        /// copy.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        private string _dorleVanName = "New Concrete";
        public string DorleVanName
        {
            get => _dorleVanName;
            set { _dorleVanName = value; OnPropertyChanged(); }
        }

        private string _revitName = string.Empty;
        public string RevitName
        {
            get => _revitName;
            set { _revitName = value; OnPropertyChanged(); }
        }

        private string _etabsName = string.Empty;
        public string EtabsName
        {
            get => _etabsName;
            set { _etabsName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// These defaults are independent constants. Changing Fc does not recompute ElasticModulus
        /// or any other property.
        /// </summary>
        private double _fc = 30.0;
        public double Fc
        {
            get => _fc;
            set { _fc = value; OnPropertyChanged(); }
        }

        private double _elasticModulus = 32836.0;
        public double ElasticModulus
        {
            get => _elasticModulus;
            set { _elasticModulus = value; OnPropertyChanged(); }
        }

        private double _poissonRatio = 0.2;
        public double PoissonRatio
        {
            get => _poissonRatio;
            set { _poissonRatio = value; OnPropertyChanged(); }
        }

        private double _unitWeight = 25.0;
        public double UnitWeight
        {
            get => _unitWeight;
            set { _unitWeight = value; OnPropertyChanged(); }
        }

        private double _thermalCoeff = 0.00001;
        public double ThermalCoeff
        {
            get => _thermalCoeff;
            set { _thermalCoeff = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Private, so only this class's setters raise the event; the name comes from
        /// CallerMemberName.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
