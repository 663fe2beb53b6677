/*
 * Binds the project parameters page to the project's parameter object: each property reads and
 * writes that object directly, then raises PropertyChanged under its own name. Nothing is staged
 * or compared, so every edit lands on the shared object as it is made.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The Project Parameters page. Every setter writes straight into the project's
    /// <see cref="ProjectParameters"/>, so there is nothing to apply or cancel.
    /// </summary>
    public class ProjectParametersViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The object passed in, not a copy; all eleven bound properties read from and write into
        /// it.
        /// </summary>
        private readonly ProjectParameters _p;

        public ProjectParametersViewModel(ProjectParameters parameters)
        {
            _p = parameters;
        }

        /// <summary>
        /// Static, so every instance offers the same two choices; PDeltaOption's setter stores
        /// whatever string it is given.
        /// </summary>
        public static IReadOnlyList<string> PDeltaOptions { get; } = new[] { "No", "Yes" };

        /// <summary>
        /// No setter compares old and new values, so assigning an equal value still raises
        /// PropertyChanged.
        /// </summary>
        public string ProjectName { get => _p.ProjectName; set { _p.ProjectName = value; OnPropertyChanged(); } }
        public string ProjectLocation { get => _p.ProjectLocation; set { _p.ProjectLocation = value; OnPropertyChanged(); } }
        public string Units { get => _p.Units; set { _p.Units = value; OnPropertyChanged(); } }
        public string DesignCode { get => _p.DesignCode; set { _p.DesignCode = value; OnPropertyChanged(); } }
        public string AnalysisCode { get => _p.AnalysisCode; set { _p.AnalysisCode = value; OnPropertyChanged(); } }
        public string PDeltaOption { get => _p.PDeltaOption; set { _p.PDeltaOption = value; OnPropertyChanged(); } }
        public int NumberOfModes { get => _p.NumberOfModes; set { _p.NumberOfModes = value; OnPropertyChanged(); } }
        public string SiteClass { get => _p.SiteClass; set { _p.SiteClass = value; OnPropertyChanged(); } }
        public string SeismicDesignCategory { get => _p.SeismicDesignCategory; set { _p.SeismicDesignCategory = value; OnPropertyChanged(); } }
        public string WindExposure { get => _p.WindExposure; set { _p.WindExposure = value; OnPropertyChanged(); } }
        public string Notes { get => _p.Notes; set { _p.Notes = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property, so setting Units raises "Units".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
