/*
 * Edits a P-Delta settings object through bindable copies, using the same session pattern as the
 * mass source editor. BeginSession keeps the settings object and copies the method, tolerance and
 * rows into the view, Ok_Click writes them back, and Cancel_Click only closes. The method choice
 * is held in one bool that is exposed through two complementary properties. The tolerance is held
 * as text and parsed only on OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views.Settings
{
    public partial class PDeltaView : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        public bool IsMethodIterative
        {
            get => _iterative;
            // IsMethodNone is derived from the same field, so its change notification is raised
            // here too; otherwise bindings to it would show a stale value.
            set { if (_iterative == value) return; _iterative = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsMethodNone)); }
        }
        private bool _iterative = false;

        public bool IsMethodNone
        {
            get => !_iterative;
            // Setting true switches the method to none. Setting false is ignored, because choosing
            // the iterative method goes through IsMethodIterative.
            set { if (value) IsMethodIterative = false; }
        }

        /// <summary>
        /// Kept as a string so the user can type freely; the text is validated only when OK is
        /// pressed.
        /// </summary>
        public string ConvergenceTolerance
        {
            get => _tolerance;
            set { if (_tolerance == value) return; _tolerance = value; OnPropertyChanged(); }
        }
        private string _tolerance = "0.001";

        public ObservableCollection<string> PatternNames { get; } = new ObservableCollection<string>();
        public ObservableCollection<PDeltaLoadPatternRow> Rows { get; } = new ObservableCollection<PDeltaLoadPatternRow>();

        public static readonly DependencyProperty IsWindowHostedProperty =
            DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(PDeltaView));
        public bool IsWindowHosted
        {
            get => (bool)GetValue(IsWindowHostedProperty);
            set => SetValue(IsWindowHostedProperty, value);
        }

        public Action? CloseAction { get; set; }

        /// <summary>Load settings + pattern list into the UI.</summary>
        public void BeginSession(PDeltaSettings settings, IReadOnlyList<string> loadPatternNames)
        {
            _settings = settings;

            PatternNames.Clear();
            foreach (var n in loadPatternNames) PatternNames.Add(n);

            IsMethodIterative = settings.Method == PDeltaMethod.IterativeBasedOnLoads;
            // Formatted with the invariant culture so the text round-trips through the invariant
            // parse in Ok_Click; for example, 0.001 shows as "0.001" whatever the user's locale.
            ConvergenceTolerance = settings.RelativeConvergenceTolerance.ToString(CultureInfo.InvariantCulture);

            Rows.Clear();
            foreach (var r in settings.LoadPatternRows)
                Rows.Add(new PDeltaLoadPatternRow { LoadPattern = r.LoadPattern, ScaleFactor = r.ScaleFactor });
        }

        private PDeltaSettings? _settings;

        public PDeltaView()
        {
            InitializeComponent();
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            Rows.Add(new PDeltaLoadPatternRow { LoadPattern = string.Empty, ScaleFactor = 1.0 });
        }

        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            if (RowsGrid.SelectedItem is PDeltaLoadPatternRow row)
                Rows.Remove(row);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // write back
            if (_settings != null)
            {
                _settings.Method = IsMethodIterative ? PDeltaMethod.IterativeBasedOnLoads : PDeltaMethod.None;
                // Only a parsable, positive value replaces the stored tolerance. "1e-4" is stored
                // as 0.0001, while "0", "-0.01" or "abc" leave the old value in place without any
                // message. The method and the rows are written back either way.
                if (double.TryParse(ConvergenceTolerance,
                    NumberStyles.Float, CultureInfo.InvariantCulture, out var tol) && tol > 0)
                {
                    _settings.RelativeConvergenceTolerance = tol;
                }

                _settings.LoadPatternRows.Clear();
                foreach (var r in Rows)
                    _settings.LoadPatternRows.Add(new PDeltaLoadPatternRow { LoadPattern = r.LoadPattern, ScaleFactor = r.ScaleFactor });
            }
            CloseAction?.Invoke();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
            => CloseAction?.Invoke();

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
