/*
 * Edits a mass source settings object through copies held in bindable properties and a row
 * collection. BeginSession must run first. It keeps the settings object, fills the pattern name
 * list and copies the settings' flags and rows into the view. Edits then change only those copies.
 * Ok_Click copies them back into the same settings object, Cancel_Click discards them, and both
 * finish by calling CloseAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views.Settings
{
    public partial class MassSourceView : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        public string SourceName
        {
            get => _name;
            // Returns early when the value is unchanged, so PropertyChanged fires only on a real
            // change; the three flag properties below use the same guard.
            set { if (_name == value) return; _name = value; OnPropertyChanged(); }
        }
        private string _name = "MsSrc1";

        public bool IncludeLateralMass
        {
            get => _includeLateral;
            set { if (_includeLateral == value) return; _includeLateral = value; OnPropertyChanged(); }
        }
        private bool _includeLateral = true;

        public bool IncludeVerticalMass
        {
            get => _includeVertical;
            set { if (_includeVertical == value) return; _includeVertical = value; OnPropertyChanged(); }
        }
        private bool _includeVertical = false;

        public bool LumpLateralMassAtStoryLevels
        {
            get => _lumpLateral;
            set { if (_lumpLateral == value) return; _lumpLateral = value; OnPropertyChanged(); }
        }
        private bool _lumpLateral = true;

        /// <summary>
        /// Names offered for the load pattern column; refilled by BeginSession and never written
        /// back to the settings.
        /// </summary>
        public ObservableCollection<string> PatternNames { get; } = new ObservableCollection<string>();
        public ObservableCollection<MassSourceLoadPatternRow> Rows { get; } = new ObservableCollection<MassSourceLoadPatternRow>();

        public static readonly DependencyProperty IsWindowHostedProperty =
            DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(MassSourceView));
        public bool IsWindowHosted
        {
            get => (bool)GetValue(IsWindowHostedProperty);
            set => SetValue(IsWindowHostedProperty, value);
        }

        public Action? CloseAction { get; set; }

        /// <summary>Load settings + pattern list into the UI.</summary>
        public void BeginSession(MassSourceSettings settings, IReadOnlyList<string> loadPatternNames)
        {
            _settings = settings;

            PatternNames.Clear();
            foreach (var n in loadPatternNames) PatternNames.Add(n);

            SourceName = settings.Name;
            IncludeLateralMass = settings.IncludeLateralMass;
            IncludeVerticalMass = settings.IncludeVerticalMass;
            LumpLateralMassAtStoryLevels = settings.LumpLateralMassAtStoryLevels;

            Rows.Clear();
            // Each row is copied into a new object so grid edits leave settings.LoadPatternRows
            // untouched until OK is pressed.
            foreach (var r in settings.LoadPatternRows)
                Rows.Add(new MassSourceLoadPatternRow { LoadPattern = r.LoadPattern, Multiplier = r.Multiplier });
        }

        private MassSourceSettings? _settings;

        public MassSourceView()
        {
            InitializeComponent();
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            Rows.Add(new MassSourceLoadPatternRow { LoadPattern = string.Empty, Multiplier = 1.0 });
        }

        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the single current SelectedItem; nothing happens when no row is
            // selected.
            if (RowsGrid.SelectedItem is MassSourceLoadPatternRow row)
                Rows.Remove(row);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // write back
            if (_settings != null)
            {
                // A blank or whitespace-only name falls back to "MsSrc1": for example "  " trims
                // to length 0 and is replaced, while " A " is stored as "A".
                _settings.Name = SourceName.Trim().Length > 0 ? SourceName.Trim() : "MsSrc1";
                _settings.IncludeLateralMass = IncludeLateralMass;
                _settings.IncludeVerticalMass = IncludeVerticalMass;
                _settings.LumpLateralMassAtStoryLevels = LumpLateralMassAtStoryLevels;

                // The settings list is cleared and refilled with fresh copies, so it ends up
                // holding the grid's rows in grid order and shares no row objects with the view.
                _settings.LoadPatternRows.Clear();
                foreach (var r in Rows)
                    _settings.LoadPatternRows.Add(new MassSourceLoadPatternRow { LoadPattern = r.LoadPattern, Multiplier = r.Multiplier });
            }
            // Runs even when BeginSession was never called, so OK then only closes.
            CloseAction?.Invoke();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
            => CloseAction?.Invoke();

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
