using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;
using DorleVan.Builder.Views.ColumnReinforcement;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The inputs every column group is designed with: the main bar sizes, the project's column
    /// tie bar, the column cover and the column reinforcement ratio (percent).
    /// </summary>
    public sealed record ColumnDesignSettings(
        IReadOnlyList<BarSizeDefinition> MainBarSizes,
        string? TieBarId,
        double? TieDiameterMm,
        double CoverMm,
        double RatioPct)
    {
        /// <summary>
        /// The same choices the ETABS writer makes: main bars are the sizes marked as main bars with
        /// a positive diameter; the tie is the tie-capable size matching the chosen id (trimmed,
        /// ignoring case); the cover is the Columns cover (40 mm when unset).
        /// </summary>
        public static ColumnDesignSettings From(
            IEnumerable<RebarSize> rebarSizes, string? tieBarId, CoverSettings cover, ProjectParameters parameters)
        {
            var sizes = rebarSizes.ToList();
            RebarSize? tie = string.IsNullOrWhiteSpace(tieBarId) ? null : sizes.FirstOrDefault(s =>
                s.CanBeUsedAsTie && !string.IsNullOrWhiteSpace(s.BarId)
                && string.Equals(s.BarId.Trim(), tieBarId.Trim(), StringComparison.OrdinalIgnoreCase));
            return new ColumnDesignSettings(
                sizes.Where(s => s.CanBeUsedAsMainBar && s.BarDiameter > 0)
                    .Select(s => new BarSizeDefinition(s.BarId, s.BarId, s.BarDiameter)).ToList(),
                tieBarId,
                tie != null && tie.BarDiameter > 0 ? tie.BarDiameter : null,
                cover.CoverForKey(CoverCategory.Columns, 40),
                parameters.ColumnsReinfRatioPct);
        }
    }

    /// <summary>
    /// The project's record of column group choices, keyed by group key (the BuilderViewModel's
    /// ColumnGroup* dictionaries, which the ETABS writer and the project file read).
    /// </summary>
    public sealed record ColumnGroupSelectionStore(
        IDictionary<string, int> SelectedSolutions,
        IDictionary<string, string> Signatures,
        IDictionary<string, ReinforcementDesign> Accepted,
        IDictionary<string, ColumnGroupCardViewModel.UserDefinedSelection> UserDefined);

    /// <summary>
    /// One column group on the Column Grouping page: up to three designed main-bar options and a
    /// user-defined arrangement. Choosing one records it at once in the project's store; the
    /// section preview shows the chosen arrangement.
    /// </summary>
    public class ColumnGroupCardViewModel : INotifyPropertyChanged
    {
        /// <summary>A user-defined arrangement: bars per face (rectangular) or in total (circular).</summary>
        public sealed record UserDefinedSelection(int BarsWidth, int BarsDepth, int TotalBars, string MainBarId);

        private readonly ColumnDesignSettings _design;
        private readonly ColumnGroupSelectionStore _store;
        private ColumnReinforcementOption? _selectedOption;
        private ColumnReinforcementOption? _chosen;
        private string _message;

        public ColumnGroupCardViewModel(ColumnGroupSummary group, ColumnDesignSettings design, ColumnGroupSelectionStore store)
        {
            Group = group;
            _design = design;
            _store = store;
            Signature = string.Join("|",
                group.DimA.ToString("F1", CultureInfo.InvariantCulture),
                group.DimB.ToString("F1", CultureInfo.InvariantCulture),
                design.RatioPct.ToString("R", CultureInfo.InvariantCulture),
                design.CoverMm.ToString("R", CultureInfo.InvariantCulture),
                design.TieBarId ?? "",
                string.Join(",", design.MainBarSizes.Select(s => s.BarId + ":" + s.DiameterMm.ToString("R", CultureInfo.InvariantCulture))));

            ReinforcementResult result = IsCircular
                ? CircularReinforcementDesigner.DesignCircularColumn(
                    group.DimA, design.RatioPct / 100.0, design.CoverMm, design.TieDiameterMm, design.MainBarSizes)
                : ColumnReinforcementCalculator.BuildDesignOptions(ColumnDesignInputFactory.CreateInput(
                    group.Shape == ColumnShape.Square ? ColumnReinforcementShape.Square : ColumnReinforcementShape.Rectangular,
                    group.DimA, group.DimB, design.RatioPct, design.CoverMm, design.TieDiameterMm, design.MainBarSizes));
            Options = result.ProposedOptions;
            _message = string.Join(Environment.NewLine, result.Errors.Concat(result.Warnings));
            MainBarIds = design.MainBarSizes.Select(s => s.BarId).ToList();
            UserMainBarId = MainBarIds.FirstOrDefault();
            ApplyUserDefinedCommand = new RelayCommand(() => ApplyUserDefined());

            RestoreSelection();
        }

        public ColumnGroupSummary Group { get; }
        public string Key => Group.GroupKey;
        public bool IsCircular => Group.Shape == ColumnShape.Circular;
        public string Title => $"{Group.GroupName}  {Group.DimensionText}  ({Group.MemberCount})";
        public string LevelsText => $"{Group.BaseLevelName} – {Group.TopLevelName}";

        /// <summary>The design inputs the options were made with; a stored choice made with others is stale.</summary>
        public string Signature { get; }

        public IReadOnlyList<ColumnReinforcementOption> Options { get; }
        public IReadOnlyList<string> MainBarIds { get; }

        public string? UserMainBarId { get; set; }
        public int UserBarsWidth { get; set; } = ReinforcementCalculator.MinBarsPerFace;
        public int UserBarsDepth { get; set; } = ReinforcementCalculator.MinBarsPerFace;
        public int UserTotalBars { get; set; } = ReinforcementCalculator.MinCircularBars;
        public RelayCommand ApplyUserDefinedCommand { get; }

        public string Message
        {
            get => _message;
            private set { _message = value; OnPropertyChanged(); }
        }

        /// <summary>Selecting a designed option records it as the group's choice.</summary>
        public ColumnReinforcementOption? SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (ReferenceEquals(_selectedOption, value)) return;
                _selectedOption = value;
                OnPropertyChanged();
                if (value != null)
                    Record(value, null);
            }
        }

        /// <summary>The arrangement in force: the selected option or the applied user-defined one.</summary>
        public ColumnReinforcementOption? Chosen
        {
            get => _chosen;
            private set
            {
                _chosen = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SectionGeometry));
            }
        }

        public ColumnSectionGeometry SectionGeometry => Chosen is null
            ? ColumnSectionGeometry.Empty
            : IsCircular
                ? ColumnSectionGeometry.BuildCircular(Chosen, Group.DimA, _design.CoverMm, _design.TieDiameterMm ?? 0)
                : ColumnSectionGeometry.Build(Chosen, Group.DimA, Group.Shape == ColumnShape.Square ? Group.DimA : Group.DimB,
                    _design.CoverMm, _design.TieDiameterMm ?? 0);

        /// <summary>
        /// Builds the user's arrangement from the entered bar size and counts and records it as the
        /// group's choice. Returns false, recording nothing, when the arrangement is refused; the
        /// reason is shown in <see cref="Message"/>.
        /// </summary>
        public bool ApplyUserDefined()
        {
            BarSizeDefinition? size = _design.MainBarSizes.FirstOrDefault(s => s.BarId == UserMainBarId);
            if (size is null)
            {
                Message = ColumnReinforcementCalculationMessages.NoMainBarSizes;
                return false;
            }
            if (_design.TieDiameterMm is not double tie)
            {
                Message = ColumnReinforcementCalculationMessages.TieDiameterRequired;
                return false;
            }

            double ratio = _design.RatioPct / 100.0;
            ReinforcementCalculator.Result result = IsCircular
                ? ReinforcementCalculator.BuildCircularOption(size, UserTotalBars, Group.DimA, _design.CoverMm, tie, ratio)
                : ReinforcementCalculator.BuildRectangularOption(size, UserBarsWidth, UserBarsDepth, Group.DimA,
                    Group.Shape == ColumnShape.Square ? Group.DimA : Group.DimB, _design.CoverMm, tie, ratio);
            if (!result.IsValid)
            {
                Message = result.Error ?? string.Empty;
                return false;
            }

            _selectedOption = null;
            OnPropertyChanged(nameof(SelectedOption));
            Record(result.Option!, new UserDefinedSelection(
                IsCircular ? 0 : UserBarsWidth, IsCircular ? 0 : UserBarsDepth, result.Option!.TotalBarCount, size.BarId));
            Message = string.Empty;
            return true;
        }

        /// <summary>
        /// A designed option is stored under its option number (1-3), a user-defined one under
        /// <see cref="ReinforcementCalculator.UserDefinedSolutionNumber"/> with its counts; either
        /// way the accepted design and the input signature are stored with it.
        /// </summary>
        private void Record(ColumnReinforcementOption option, UserDefinedSelection? userDefined)
        {
            _store.SelectedSolutions[Key] = userDefined is null ? option.OptionNumber : ReinforcementCalculator.UserDefinedSolutionNumber;
            _store.Signatures[Key] = Signature;
            _store.Accepted[Key] = ReinforcementDesign.FromOption(option, _design.TieBarId ?? string.Empty, _design.TieDiameterMm);
            if (userDefined is null)
                _store.UserDefined.Remove(Key);
            else
                _store.UserDefined[Key] = userDefined;
            Chosen = option;
        }

        /// <summary>
        /// Shows the group's stored choice when it was made with the current inputs; a choice made
        /// with other inputs stays stored but is reported, so it can be chosen again.
        /// </summary>
        private void RestoreSelection()
        {
            if (!_store.SelectedSolutions.TryGetValue(Key, out int number))
                return;
            if (!_store.Signatures.TryGetValue(Key, out string? signature) || signature != Signature)
            {
                Message = "The design inputs changed since this group's reinforcement was chosen; choose again.";
                return;
            }

            if (number == ReinforcementCalculator.UserDefinedSolutionNumber && _store.UserDefined.TryGetValue(Key, out UserDefinedSelection? ud))
            {
                UserMainBarId = ud.MainBarId;
                UserBarsWidth = ud.BarsWidth;
                UserBarsDepth = ud.BarsDepth;
                UserTotalBars = ud.TotalBars;
                ApplyUserDefined();
            }
            else if (number >= 1 && number <= Options.Count)
            {
                _selectedOption = Options[number - 1];
                Chosen = _selectedOption;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
