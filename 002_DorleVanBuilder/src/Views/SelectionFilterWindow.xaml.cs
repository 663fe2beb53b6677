/*
 * Shows one checkbox row per selection category, with each row's count beside it, so the user can
 * choose which object types stay selected. The constructor builds the rows and records each
 * category with its checkbox in `_rows`. That list is the single source for both
 * `SelectedObjectTypes` and the running total. Every check change, including those made by the
 * Check All and Check None buttons, recomputes the total from the currently checked rows. OK sets
 * a true dialog result, and the caller then reads `SelectedObjectTypes`.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Services.Selection;

namespace DorleVan.Builder.Views
{
    public partial class SelectionFilterWindow : Window
    {
        private readonly IReadOnlyList<SelectionCategory> _categories;
        /// <summary>
        /// Pairs each category with its own checkbox, so the checked state can be mapped back to an
        /// object type without searching the visual tree.
        /// </summary>
        private readonly List<(SelectionCategory Category, CheckBox CheckBox)> _rows = new();

        public SelectionFilterWindow(IReadOnlyList<SelectionCategory> categories)
        {
            InitializeComponent();
            // This is assigned before the loop because `UpdateTotal` reads it.
            _categories = categories;

            foreach (var cat in categories)
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 5) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Every row starts checked. The handlers are attached only afterwards, so this
                // initial state raises no update; the explicit `UpdateTotal` call after the loop
                // fills in the total.
                var cb = new CheckBox
                {
                    Content = cat.Label,
                    IsChecked = true,
                    Style = (Style)Resources["FilterCheckStyle"],
                };
                cb.Checked += (_, _) => UpdateTotal();
                cb.Unchecked += (_, _) => UpdateTotal();

                var count = new TextBlock
                {
                    Text = cat.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Style = (Style)Resources["FilterCountText"],
                };
                Grid.SetColumn(count, 1);

                row.Children.Add(cb);
                row.Children.Add(count);
                CategoryRows.Children.Add(row);
                _rows.Add((cat, cb));
            }

            UpdateTotal();
        }

        /// <summary>
        /// The set is rebuilt on every read, and it compares case-sensitively. Two categories that
        /// share an object type collapse into a single entry.
        /// </summary>
        public IReadOnlySet<string> SelectedObjectTypes =>
            _rows.Where(r => r.CheckBox.IsChecked == true).Select(r => r.Category.ObjectType).ToHashSet(
                System.StringComparer.Ordinal);

        private void UpdateTotal()
        {
            TotalText.Text = "Total selected: " + SelectionCategoryFilter.CountSelected(_categories, SelectedObjectTypes)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Each box whose state actually changes raises Checked, so the total is recomputed
            // once per changed box.
            foreach (var (_, cb) in _rows)
                cb.IsChecked = true;
        }

        private void CheckNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (var (_, cb) in _rows)
                cb.IsChecked = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
