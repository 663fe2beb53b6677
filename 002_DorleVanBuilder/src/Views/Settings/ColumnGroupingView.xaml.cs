using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.ColumnReinforcement;

namespace DorleVan.Builder.Views.Settings
{
    /// <summary>
    /// Column Grouping page (DataContext: the BuilderViewModel). Groups the project's columns by
    /// shape, size and level span, and shows one card per group to choose its main reinforcement.
    /// The cards are built when the page is first shown and again after a project reload.
    /// </summary>
    public partial class ColumnGroupingView : UserControl
    {
        public Action? CloseAction { get; set; }

        public ObservableCollection<ColumnGroupCardViewModel> Cards { get; } = new();

        private bool _built;

        public ColumnGroupingView()
        {
            InitializeComponent();
            IsVisibleChanged += (_, _) => { if (IsVisible && !_built) BuildCards(); };
        }

        /// <summary>Drops the cards of the previous project; a visible page rebuilds them at once.</summary>
        public void ResetForProjectReload()
        {
            Cards.Clear();
            _built = false;
            if (IsVisible) BuildCards();
        }

        /// <summary>
        /// Brings the stored group records in line with the current columns (grouping afresh when
        /// nothing has been grouped yet), then makes one card per group.
        /// </summary>
        private void BuildCards()
        {
            if (DataContext is not BuilderViewModel bvm) return;
            if (!ColumnGrouper.ReconcileGroupRecords(bvm.ColumnGroupRecords, bvm.ColumnsByLevel, bvm.Levels))
                Regroup(bvm);
            else
                FillCards(bvm);
        }

        private void Regroup(BuilderViewModel bvm)
        {
            var result = ColumnGrouper.GroupColumns(bvm.ColumnsByLevel, bvm.Levels);
            ColumnGrouper.ExportGroupRecords(bvm.ColumnGroupRecords, result);
            FillCards(bvm);
            StatusText.Text = string.Join(Environment.NewLine, result.Warnings);
        }

        private void FillCards(BuilderViewModel bvm)
        {
            var design = ColumnDesignSettings.From(bvm.RebarSizes, bvm.SelectedColumnTieBarId, bvm.CoverSettings, bvm.ProjectParameters);
            var store = new ColumnGroupSelectionStore(
                bvm.ColumnGroupSelectedSolutions, bvm.ColumnGroupSelectionSignatures,
                bvm.ColumnGroupAcceptedReinf, bvm.ColumnGroupUserDefined);
            Cards.Clear();
            foreach (var group in ColumnGrouper.SummarizeGroups(bvm.ColumnGroupRecords, bvm.ColumnsByLevel))
                Cards.Add(new ColumnGroupCardViewModel(group, design, store));
            StatusText.Text = string.Empty;
            _built = true;
        }

        private void Regroup_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is BuilderViewModel bvm)
                Regroup(bvm);
        }

        private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();

        /// <summary>Draws the card's section on its canvas, and again whenever the card's choice changes.</summary>
        private void SectionCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Canvas canvas || canvas.DataContext is not ColumnGroupCardViewModel card) return;
            ColumnSectionRenderer.Draw(canvas, card.SectionGeometry);
            PropertyChangedEventHandler redraw = (_, a) =>
            {
                if (a.PropertyName == nameof(ColumnGroupCardViewModel.SectionGeometry))
                    ColumnSectionRenderer.Draw(canvas, card.SectionGeometry);
            };
            card.PropertyChanged += redraw;
            canvas.Unloaded += (_, _) => card.PropertyChanged -= redraw;
        }
    }
}
