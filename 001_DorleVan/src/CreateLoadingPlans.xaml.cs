/*
 * Builds a window where the user picks levels, a scale, a floor-plan view template and a naming
 * mode, then hands them to ExecuteCreateAsync. That method checks a license flag and that a
 * floor-plan view family type exists. It then fetches loading regions through a bridge request,
 * buckets them by level name, and runs LoadingPlanExecutor once per level, each level in its own
 * transaction inside one transaction group. Counts and notes collect in a Result, which
 * ShowCreateSummary shows in a message box. ExecuteCreateAsync and ShowCreateSummary are static
 * and take everything as parameters, so they do not depend on the window's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace DorleVan
{
    /// <summary>
    /// Interaction logic for CreateLoadingPlans.xaml
    /// </summary>
    public partial class CreateLoadingPlans : Window
    {
        /// <summary>
        /// Result of plan creation operation.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Incremented for each level whose ExecuteForLevel call returned with ViewCreated
            /// false; Created counts the true case.
            /// </summary>
            public int Reused;
            public int Created;
            /// <summary>
            /// Incremented once per returned level, so it always equals ScopeBoxesCreated plus
            /// ScopeBoxesUpdated.
            /// </summary>
            public int ScopeBoxesAttempted;
            public int ScopeBoxesCreated;
            public int ScopeBoxesUpdated;
            public int TagsPlaced;
            public int TagsSkippedExisting;
            /// <summary>
            /// Holds every note for the summary, not only skipped levels: the bridge error, the
            /// naming warning, no-region notices, tag errors, executor diagnostics and per-level
            /// exception messages.
            /// </summary>
            public List<string> SkippedLevels = new List<string>();
        }
        private readonly Document _doc;

        public CreateLoadingPlans(Document doc)
        {
            // Must run before the Load methods, because they set properties on controls declared
            // in the XAML.
            InitializeComponent();
            _doc = doc;
            LoadScales();
            LoadTemplates();
            LoadNamingModes();
            LoadRevitLevels();
        }

        private void LoadScales()
        {
            ScaleComboBox.ItemsSource = new List<string>
            {
                "1:25",
                "1:50",
                "1:100",
                "1:125",
                "1:150"
            };

            // Index 2 is "1:100" in the list above. Create_Click parses the text after the colon,
            // so every entry must keep the "1:n" form.
            ScaleComboBox.SelectedIndex = 2; // default 1:100
        }

        private void LoadTemplates()
        {
            var templateManager = new ViewTemplateCollector(_doc);
            var templates = templateManager.GetFloorPlanTemplates();
            TemplateComboBox.ItemsSource = templates;
            TemplateComboBox.DisplayMemberPath = "Name";
            // The template whose name matches the default template name, ignoring case, is
            // preselected. Otherwise the first one is chosen. With no templates nothing is
            // selected, and Create_Click passes a null template on.
            int idx = templates.FindIndex(v =>
                string.Equals(v.Name, DorleVan.Services.Electrical.LoadingPlanConstants.DefaultTemplateName, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0)
                TemplateComboBox.SelectedIndex = idx;
            else if (templates.Any())
                TemplateComboBox.SelectedIndex = 0; // fallback
        }

        private void LoadNamingModes()
        {
            NamingModeComboBox.ItemsSource = new List<string>
            {
                "Original",
                "Prefix + Name"
            };

            NamingModeComboBox.SelectedIndex = 0;
        }

        private void LoadRevitLevels()
        {
            // Clearing first keeps a repeated call from adding a second set of checkboxes.
            LevelsPanel.Children.Clear();

            var levelManager = new LevelCollector(_doc);
            var revitLevels = levelManager.GetLevels();

            foreach (Level level in revitLevels)
            {
                // Tag carries the Level itself, so Create_Click can recover it with "c.Tag as
                // Level" instead of looking it up by name.
                var cb = new CheckBox
                {
                    Content = level.Name,
                    Margin = new Thickness(2),
                    Tag = level
                };
                // A resource reference, unlike a fixed brush, follows later changes to the
                // "ThemeFgSecondary" resource.
                cb.SetResourceReference(Control.ForegroundProperty, "ThemeFgSecondary");
                LevelsPanel.Children.Add(cb);
            }
        }
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the level checkboxes created by LoadRevitLevels are affected.
            foreach (var child in LevelsPanel.Children.OfType<CheckBox>())
                child.IsChecked = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var child in LevelsPanel.Children.OfType<CheckBox>())
                child.IsChecked = false;
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Main UI - Executes the create logic asynchronously and return the Result
        /// </summary>
        public static async System.Threading.Tasks.Task<Result> ExecuteCreateAsync(
            Document doc,
            IList<Level> selectedLevels,
            View template,
            int scale,
            string namingPattern)
        {
            // A null return means no work was done; Create_Click then shows no summary but still
            // closes the window.
            if (!DorleVan.IDM.ControlID.IsFreelance)
            {
                MessageBox.Show(
                    "The current DorleVan license does not allow this feature.",
                    "License Permission",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return null;
            }

            // Any stops at the first ViewFamilyType whose family is FloorPlan.
            var floorPlanVft = new Autodesk.Revit.DB.FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                .Cast<Autodesk.Revit.DB.ViewFamilyType>()
                .Any(v => v.ViewFamily == Autodesk.Revit.DB.ViewFamily.FloorPlan);

            if (!floorPlanVft)
            {
                MessageBox.Show(
                    "No FloorPlan view family type is available in this model. " +
                    "At least one floor-plan view family type is required to create loading plans.",
                    "DorleVan — No Floor Plan Type",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }

            var result = new Result();

            // 1. Async External Request Calc
            var request = await DorleVan.Services.Electrical.LoadingPlanBridge.BuildRequestAsync();

            // A bridge error is only recorded as a note; the run continues, possibly with no
            // regions.
            if (!string.IsNullOrEmpty(request.BridgeError))
            {
                result.SkippedLevels.Add(request.BridgeError);
            }

            var regionsByLevel = GroupRegionsByLevel(request.Regions, selectedLevels);

            // 3. Main Execution TransactionGroup
            using (TransactionGroup tg = new TransactionGroup(doc, "DorleVan - Create Loading Plans"))
            {
                // Each level commits its own transaction; Assimilate below merges them into one
                // undo entry, while a failed level is rolled back alone.
                tg.Start();

                var executor = new DorleVan.Services.Electrical.LoadingPlanExecutor(doc);
                bool namePatternWarningAdded = false;
                foreach (var level in selectedLevels)
                {
                    // Apply prefix replacement safely
                    string resolvedNamingPattern = namingPattern.Replace(DorleVan.Services.Electrical.LoadingPlanConstants.NamePatternLevelToken, level.Name);
                    List<BuilderLoadingRegion> levelRegions;
                    // Leaves levelRegions null when the level name is not a key, for example when
                    // the bridge returned no region list.
                    regionsByLevel.TryGetValue(level.Name, out levelRegions);
                    if (!namingPattern.Contains(DorleVan.Services.Electrical.LoadingPlanConstants.NamePatternLevelToken))
                    {
                        // A per-level suffix keeps names distinct; pattern "LP" on level "L1"
                        // becomes "LP" + RoomNamePrefix + "L1". The flag limits the warning to one
                        // note per run.
                        resolvedNamingPattern = namingPattern + DorleVan.Services.Electrical.LoadingPlanConstants.RoomNamePrefix + level.Name;
                        if (!namePatternWarningAdded)
                        {
                            result.SkippedLevels.Add($"Plan names do not include the {DorleVan.Services.Electrical.LoadingPlanConstants.NamePatternLevelToken} token, so unique per-level suffixes were appended. If LoadingMark parameter is not available, duplicate original view names on later levels may be skipped because Revit view names must be unique document-wide.");
                            namePatternWarningAdded = true;
                        }
                    }

                    // Only a note: the plan is still built, with a null or empty region list
                    // passed to the executor.
                    if (levelRegions == null || levelRegions.Count == 0)
                    {
                        result.SkippedLevels.Add($"'{level.Name}' - no loading regions returned by bridge — plan created without regions");
                    }

                    using (Transaction t = new Transaction(doc, "Create Plan - " + level.Name))
                    {
                        t.Start();
                        try
                        {
                            var pres = executor.ExecuteForLevel(
                                level,
                                template,
                                scale,
                                resolvedNamingPattern,
                                levelRegions);

                            // These counters change before Commit, so they reflect what
                            // ExecuteForLevel reported.
                            if (pres.ViewCreated) result.Created++; else result.Reused++;
                            result.ScopeBoxesAttempted++;
                            if (pres.ScopeBoxCreated) result.ScopeBoxesCreated++;
                            else result.ScopeBoxesUpdated++;
                            result.TagsPlaced += pres.TagsPlaced;
                            result.TagsSkippedExisting += pres.TagsSkippedExisting;
                            if (!string.IsNullOrEmpty(pres.TagError))
                                result.SkippedLevels.Add(pres.TagError);
                            result.SkippedLevels.AddRange(pres.Diagnostics);
                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Only this level's changes are undone. The message is prefixed with
                            // the level name, and the loop moves on to the next level.
                            t.RollBack();
                            result.SkippedLevels.Add(
                                $"'{level.Name}' - {ex.Message}");
                        }
                    }
                }
                // Assimilate turns the committed per-level transactions into a single undo step
                // named after the group.
                tg.Assimilate();
            }

            return result;
        }

        /// <summary>
        /// Keys compare case-insensitively. Only selected levels get buckets, so regions naming any
        /// other level are dropped.
        /// </summary>
        private static Dictionary<string, List<BuilderLoadingRegion>> GroupRegionsByLevel(
            List<BuilderLoadingRegion> regions,
            IList<Level> selectedLevels)
        {
            var regionsByLevel = new Dictionary<string, List<BuilderLoadingRegion>>(StringComparer.OrdinalIgnoreCase);
            // With no region list the dictionary stays empty, so every level later gets null from
            // TryGetValue.
            if (regions == null)
                return regionsByLevel;

            foreach (var level in selectedLevels)
                regionsByLevel[level.Name] = new List<BuilderLoadingRegion>();

            foreach (var region in regions)
            {
                // LevelName is preferred. LevelId is used only when LevelName is blank, and it
                // matches only if it equals a selected level's name; a region with LevelName ""
                // and LevelId "Level 1" lands in the "Level 1" bucket.
                string key = !string.IsNullOrWhiteSpace(region.LevelName)
                    ? region.LevelName
                    : region.LevelId;
                if (!string.IsNullOrWhiteSpace(key) &&
                    regionsByLevel.TryGetValue(key, out var bucket))
                {
                    bucket.Add(region);
                }
            }

            return regionsByLevel;
        }

        /// <summary>
        /// Shows an info dialog summarising what was created.
        /// </summary>
        public static void ShowCreateSummary(Result result)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Loading Plans Generation Complete");
            sb.AppendLine();
            sb.AppendLine("=== Plans ===");
            sb.AppendLine($"Existing plans reused: {result.Reused}");
            sb.AppendLine($"New plans created:   {result.Created}");
            sb.AppendLine();
            sb.AppendLine("=== Scope Boxes ===");
            sb.AppendLine($"Generation tried:      {result.ScopeBoxesAttempted}");
            sb.AppendLine($"Created:               {result.ScopeBoxesCreated}");
            sb.AppendLine($"Updated:               {result.ScopeBoxesUpdated}");
            sb.AppendLine();
            sb.AppendLine("=== Room Tags ===");
            sb.AppendLine($"Tags placed:           {result.TagsPlaced}");
            sb.AppendLine($"Tags skipped:          {result.TagsSkippedExisting}");

            // Blank entries are removed and identical messages are merged, so the same text from
            // several levels appears once.
            var diagnostics = result.SkippedLevels.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            if (diagnostics.Count > 0)
            {
                sb.AppendLine();
                // The list is capped at 20 entries. With 25 notes the header reads "25 note(s) —
                // first 20 shown", 20 bullets follow, and then "… and 5 more".
                sb.AppendLine(diagnostics.Count <= 20
                    ? $"=== {diagnostics.Count} note(s) ==="
                    : $"=== {diagnostics.Count} note(s) — first {20} shown ===");
                foreach (var d in diagnostics.Take(20))
                    sb.AppendLine("  • " + d);
                if (diagnostics.Count > 20)
                    sb.AppendLine($"  … and {diagnostics.Count - 20} more");
            }

            MessageBox.Show(
                sb.ToString(),
                "DorleVan — Loading Plans",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private async void Create_Click(object sender, RoutedEventArgs e)
        {
            // Levels come back in panel order, which is the order GetLevels returned, and are
            // processed in that order.
            var selectedLevels = LevelsPanel.Children
                .OfType<CheckBox>()
                .Where(c => c.IsChecked == true)
                .Select(c => c.Tag as Level)
                .ToList();



            if (!selectedLevels.Any())
            {
                MessageBox.Show(
                    "Please select at least one level.",
                    "Validation",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (ScaleComboBox.SelectedItem == null)
            {
                MessageBox.Show(
                    "Please select a scale.",
                    "Validation",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var selectedTemplate = TemplateComboBox.SelectedItem as View;

            // "1:50".Split(':')[1] is "50", giving scale 50.
            int scaleValue =
                int.Parse(ScaleComboBox.SelectedItem.ToString().Split(':')[1]);
            // Original mode or a blank box falls back to NamePatternToken.
            string namingPattern = NamingModeComboBox.SelectedIndex != 1 || string.IsNullOrWhiteSpace(NamingPatternTextBox.Text) ? DorleVan.Services.Electrical.LoadingPlanConstants.NamePatternToken : NamingPatternTextBox.Text;

            try
            {
                // Disabling the button during the await stops a second click from starting an
                // overlapping run.
                CreateButton.IsEnabled = false;
                
                var result = await ExecuteCreateAsync(
                    _doc,
                    selectedLevels,
                    selectedTemplate,
                    scaleValue,
                    namingPattern);

                if (result != null)
                {
                    ShowCreateSummary(result);
                }

                // Reached after every completed call, including a null result from a failed
                // license or view-type check.
                this.Close();
            }
            finally
            {
                // Runs even if ExecuteCreateAsync throws, so the button is not left disabled.
                CreateButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enables the naming pattern box only for the prefix naming mode.
        /// </summary>
        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // index 0 = Original (just name, no pattern needed)
            // index 1 = Prefix + Name (pattern required)
            if (NamingModeComboBox.SelectedIndex == 1)
                NamingPatternTextBox.IsEnabled = true;
            else
                NamingPatternTextBox.IsEnabled = false;
        }
    }
}
