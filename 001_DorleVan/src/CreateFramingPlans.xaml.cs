/*
 * Shows a WPF dialog that collects Revit levels, a scale, a structural plan view template and a
 * naming pattern, then passes them to ExecuteCreate. ExecuteCreate opens one transaction group and
 * one Revit transaction per selected level. For each level it gets a plan from
 * CreateFramingPlanService, then places curve lines, plot scope boxes, a callout and two section
 * markers through the curve-line and annotation services, adding every outcome to one
 * CreateResult. A failure rolls back only that level's transaction and records a message, and the
 * other levels still commit. ShowCreateSummary turns the totals and de-duplicated messages into
 * one modal report, and then the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class CreateFramingPlans : Window
    {
        /// <summary>
        /// The document passed in by the caller; every loader queries it and the Create path
        /// changes it.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// InitializeComponent must run first, because each Load method writes into named controls
        /// that exist only once the XAML is loaded.
        /// </summary>
        public CreateFramingPlans(Document doc)
        {
            InitializeComponent();
            _doc = doc;

            LoadScales();
            LoadTemplates();
            LoadNamingModes();
            LoadRevitLevels();
        }

        private void LoadScales()
        {
            // Scales are kept as "1:N" strings, and Create_Click reads the number after the colon,
            // so any new entry must keep that shape.
            ScaleComboBox.ItemsSource = new List<string>
            {
                "1:20",
                "1:50",
                "1:100",
                "1:200",
                "1:500"
            };

            ScaleComboBox.SelectedIndex = 2; // default 1:100
        }
        private void LoadTemplates()
        {
            // Options come from ViewTemplateCollector; each item's Name is used both for display
            // and for choosing the default below.
            var resolver = new ViewTemplateCollector(_doc);

            var options = resolver.GetStructuralPlanTemplates();

            TemplateComboBox.ItemsSource = options;
            TemplateComboBox.DisplayMemberPath = "Name";

            // Default-select "TL4" (case-insensitive on Name); fall back to the
            // first option to avoid an empty combo.
            int tl4Index = options.FindIndex(o =>
                string.Equals(o.Name, "TL4",
                    StringComparison.OrdinalIgnoreCase));
            // With no "TL4" match and no options, nothing is selected, and Create_Click then
            // passes a null template.
            if (tl4Index >= 0)
            {
                TemplateComboBox.SelectedIndex = tl4Index;
            }
            else if (options.Any())
            {
                TemplateComboBox.SelectedIndex = 0;
            }
        }

        private void LoadNamingModes()
        {
            // Index 1 means Custom both here and in Create_Click, so the order of this list
            // matters.
            NamingModeComboBox.ItemsSource = new List<string> { "Default", "Custom" };
            NamingModeComboBox.SelectedIndex = 0;
        }

        private void LoadRevitLevels()
        {
            // Clearing first keeps a second call from adding duplicate checkboxes.
            LevelsPanel.Children.Clear();

            var service = new LevelCollector(_doc);
            var levels = service.GetLevels();

            foreach (var lvl in levels)
            {
                // The Level object itself is stored in Tag, which is how Create_Click gets the
                // selection back without looking levels up by name.
                var cb = new CheckBox
                {
                    Content = lvl.Name,
                    Margin = new Thickness(2),
                    Tag = lvl
                };
                // A resource reference rather than a fixed brush, so the text colour follows the
                // "Brush.Page.Text" entry if it changes at run time.
                cb.SetResourceReference(Control.ForegroundProperty, "Brush.Page.Text");

                LevelsPanel.Children.Add(cb);
            }
        }

        /// <summary>
        /// Only CheckBox children are changed, so any other elements in the panel are left alone.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cb in LevelsPanel.Children.OfType<CheckBox>())
                cb.IsChecked = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cb in LevelsPanel.Children.OfType<CheckBox>())
                cb.IsChecked = false;
        }

        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern box can be edited only in Custom mode; in Default mode Create_Click
            // ignores its text.
            if (NamingModeComboBox.SelectedIndex == 1) // Custom
            {
                NamingPatternTextBox.IsEnabled = true;
            }
            else
            {
                NamingPatternTextBox.IsEnabled = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // ---------------- Create (single execution path) ----------------

        /// <summary>
        /// Aggregate result of one framing-plan run.
        /// </summary>
        public class CreateResult
        {
            // Plan-step accounting (one row per Level processed).
            public int FramingPlansCreated;
            public int FramingPlansReused;
            /// <summary>
            /// Each level that gets past CreateForLevel adds one to ActionProcessed and one to
            /// exactly one of ActionCreated or ActionReused.
            /// </summary>
            public int ActionProcessed;
            public int ActionCreated;
            public int ActionReused;
            public int PlotScopeCreated;
            public int PlotScopeReused;
            /// <summary>
            /// These totals add up the per-plan counts that the annotation service returns, so one
            /// level can add more than one.
            /// </summary>
            public int PlotScopeSkipped;

            // Section Markers and View Callouts
            public int SectionMarkerNSCreated;
            public int SectionMarkerWECreated;
            public int CalloutCreated;
            /// <summary>
            /// The callout and both section markers all add to this single counter.
            /// </summary>
            public int SectionMarkerSkippedOutOfPlan;

            // CurveLines
            public int CurveLineCreatedNS;
            public int CurveLineCreatedWE;
            /// <summary>
            /// Skipped curve lines from both directions are added into this one counter.
            /// </summary>
            public int CurveLineSkipped;

            /// <summary>
            /// Notes from every step. The list can hold duplicates and empty strings, which
            /// ShowCreateSummary filters out.
            /// </summary>
            public System.Collections.Generic.List<string> SkipMessages
                = new System.Collections.Generic.List<string>();
        }

        // Shared accumulator for the per-plan annotation results.
        private static void AccumulateAnnotation(
            CreateResult result,
            FramingPlanAnnotationService.AnnotationResult ar,
            ref int placedCounter)
        {
            // The counter is passed by ref so one helper can update whichever CreateResult field
            // applies; the same result can count as placed and also add a message.
            if (ar.Placed)                            placedCounter++;
            if (ar.SkippedOutOfPlan)                  result.SectionMarkerSkippedOutOfPlan++;
            if (!string.IsNullOrEmpty(ar.SkipMessage)) result.SkipMessages.Add(ar.SkipMessage);
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // Resolve level selection.
            var selectedLevels = LevelsPanel.Children.OfType<CheckBox>()
                .Where(cb => cb.IsChecked == true)
                .Select(cb => cb.Tag as Level)
                .ToList();

            // The IsChecked == true test drops unchecked boxes and also the indeterminate (null)
            // state.
            if (!selectedLevels.Any())
            {
                MessageBox.Show("Please select at least one Revit level.",
                                "Selection Required",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return;
            }

            if (ScaleComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a scale.",
                                "Selection Required",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return;
            }

            // The as cast gives null when no template is selected.
            var template = TemplateComboBox.SelectedItem as View;
            // Splitting "1:100" on ':' gives "100" at index 1, so scale becomes 100.
            int scale    = int.Parse(((string)ScaleComboBox.SelectedItem).Split(':')[1]);

            // A blank or whitespace-only pattern falls back to "L{Level#}". The textbox text is
            // read only when the Custom naming mode is selected.
            string namingPattern = NamingModeComboBox.SelectedIndex != 1 || string.IsNullOrWhiteSpace(NamingPatternTextBox.Text)
                ? "L{Level#}"
                : NamingPatternTextBox.Text;

            // A null result means ExecuteCreate stopped before doing any work and already showed
            // its own message, so no summary appears; the dialog closes in both cases.
            CreateResult result = ExecuteCreate(_doc, selectedLevels, template, scale, namingPattern);
            if (result != null)
                ShowCreateSummary(result);

            Close();
        }

        /// <summary>
        /// Single execution path for the FramingPlans engine, wrapped in a
        /// <c>TransactionGroup</c>.
        /// </summary>
        public static CreateResult ExecuteCreate(
            Document doc,
            IList<Level> selectedLevels,
            View template,
            int scale,
            string namingPattern)
        {
            // Both checks run before any transaction opens, so returning null leaves the document
            // unchanged.
            if (!BuildContext.HasFramingPlanViewSupport)
            {
                MessageBox.Show(
                    "Generate framing plans requires Revit 2026.3. Update to that " +
                    "release or higher to use this tool.",
                    "Revit version not supported",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return null;
            }

            // Passes when at least one view family type in the project belongs to the structural
            // plan family.
            bool hasPlanType = new Autodesk.Revit.DB.FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                .Cast<Autodesk.Revit.DB.ViewFamilyType>()
                .Any(vft => vft.ViewFamily == ViewFamily.StructuralPlan);
            if (!hasPlanType)
            {
                MessageBox.Show(
                    "Project is missing a structural plan view family type. Framing plans cannot be created; add the required view type and rerun.",
                    "Generate Framing Plans — missing view type",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }

            var result = new CreateResult();
            // Makes sure the append note is added once per run rather than once per level.
            bool showAppendWarning = false;

            const string trgName = "DorleVan: ExcPln";
            // The group holds every per-level transaction, and Assimilate at the end merges the
            // committed ones into a single undo entry.
            using (var tg = new TransactionGroup(doc, trgName))
            {
                tg.Start();

                // The services are built once and reused for every level.
                var service = new CreateFramingPlanService(doc);
                var curveLineService = new FramingPlanCurveLineService(doc);
                var annotationService = new FramingPlanAnnotationService(doc);

                foreach (var lvl in selectedLevels)
                {
                    // The name is built for each level from the shared pattern and this level's
                    // name.
                    string planName = CreateFramingPlanService.PlanName(namingPattern, lvl.Name);

                    // Pattern without {Level#}: the Level name is appended with a "-" separator.
                    if (!namingPattern.Contains("{Level#}"))
                    {
                        if (!showAppendWarning)
                        {
                            result.SkipMessages.Add(
                                "LEVEL NAME: user-supplied template name(s) appended with Level name (text: «{Level#}» not present).");
                            showAppendWarning = true;
                        }
                    }

                    // One transaction per level, named after that level, so a failure affects only
                    // this level.
                    using (var t = new Transaction(doc,
                        "DorleVan: ExcFrmPln - " + lvl.Name))
                    {
                        t.Start();
                        try
                        {
                            var outcome = service.CreateForLevel(lvl, template, scale, planName);

                            // Each outcome counts as either created or reused, so Created plus
                            // Reused equals the number of levels that reached this line.
                            if (outcome.PlanReused) result.FramingPlansReused++;
                            else                    result.FramingPlansCreated++;

                            result.ActionProcessed++;

                            if (outcome.ActionCreated) result.ActionCreated++;
                            else                       result.ActionReused++;

                            if (!string.IsNullOrEmpty(outcome.SkippedMessage))
                                result.SkipMessages.Add(outcome.SkippedMessage);

                            ViewPlan plan = outcome.Plan;
                            // Regenerate runs after the plan step and before any placement, so the
                            // services below work on a regenerated document.
                            doc.Regenerate();

                            // Steps run in this order: north-south curve lines, west-east curve
                            // lines, scope boxes, callout, then the two section markers, all
                            // inside this level's transaction.
                            var curveLinesNS = curveLineService.PlaceCurveLinesNS(plan);
                            result.CurveLineCreatedNS += curveLinesNS.Created;
                            result.CurveLineSkipped   += curveLinesNS.Skipped;
                            if (!string.IsNullOrEmpty(curveLinesNS.Message))
                                result.SkipMessages.Add(curveLinesNS.Message);

                            var curveLinesWE = curveLineService.PlaceCurveLinesWE(plan);
                            result.CurveLineCreatedWE += curveLinesWE.Created;
                            result.CurveLineSkipped   += curveLinesWE.Skipped;
                            if (!string.IsNullOrEmpty(curveLinesWE.Message))
                                result.SkipMessages.Add(curveLinesWE.Message);

                            var scopeBoxes = annotationService.PlacePlotScopeBoxes(plan);
                            result.PlotScopeCreated += scopeBoxes.Created;
                            result.PlotScopeReused  += scopeBoxes.Reused;
                            result.PlotScopeSkipped += scopeBoxes.Skipped;
                            // Scope-box messages are added as given; empty ones are filtered out
                            // later by ShowCreateSummary.
                            result.SkipMessages.AddRange(scopeBoxes.Messages);

                            var callout = annotationService.PlaceViewCallout(plan, lvl);
                            AccumulateAnnotation(result, callout, ref result.CalloutCreated);
                            var sectionMarkerNS = annotationService.PlaceSectionMarkerNS(plan);
                            AccumulateAnnotation(result, sectionMarkerNS, ref result.SectionMarkerNSCreated);
                            var sectionMarkerWE = annotationService.PlaceSectionMarkerWE(plan);
                            AccumulateAnnotation(result, sectionMarkerWE, ref result.SectionMarkerWECreated);

                            // Reached only when every step above succeeded; the commit makes this
                            // level's changes part of the group.
                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes only this level's changes, and the loop goes on to
                            // the next level; the message names the level that failed.
                            t.RollBack();
                            result.SkipMessages.Add(
                                $"RETRY: rolled back Level \"{lvl.Name}\" (caught: {ex.Message}). Re-run after fixing the underlying issue.");
                        }
                    }
                }

                tg.Assimilate();
            }

            // Returned even when some levels were rolled back; their notes are in SkipMessages.
            return result;
        }

        /// <summary>
        /// Shows the run summary in a modal dialog.
        /// </summary>
        public static void ShowCreateSummary(CreateResult result)
        {
            // The report sections follow the order of the CreateResult fields, with each count on
            // its own indented line.
            var sb = new StringBuilder();
            sb.AppendLine("Generate Framing Plans — run complete.");
            sb.AppendLine();
            sb.AppendLine("Framing Plans:");
            sb.AppendLine($"  Created:    {result.FramingPlansCreated}");
            sb.AppendLine($"  Reused:     {result.FramingPlansReused}");
            sb.AppendLine();
            sb.AppendLine("ViewSheetSets (action):");
            sb.AppendLine($"  Processed:  {result.ActionProcessed}");
            sb.AppendLine($"  Created:    {result.ActionCreated}");
            sb.AppendLine($"  Reused:     {result.ActionReused}");
            sb.AppendLine();
            sb.AppendLine("Page_Plot_ScopeBox (30 m × 20 m):");
            sb.AppendLine($"  Created:    {result.PlotScopeCreated}");
            sb.AppendLine($"  Reused:     {result.PlotScopeReused}");
            sb.AppendLine($"  Skipped:    {result.PlotScopeSkipped}");
            sb.AppendLine();
            sb.AppendLine("Annotations (Section Markers, View Callouts, CurveLines):");
            sb.AppendLine($"  _N_S placed: {result.SectionMarkerNSCreated}");
            sb.AppendLine($"  _W_E_ placed: {result.SectionMarkerWECreated}");
            sb.AppendLine($"  Callouts created: {result.CalloutCreated}");
            sb.AppendLine($"  Skipped (out of plan): {result.SectionMarkerSkippedOutOfPlan}");
            sb.AppendLine($"  N_S created: {result.CurveLineCreatedNS}");
            sb.AppendLine($"  W_E created: {result.CurveLineCreatedWE}");
            sb.AppendLine($"  CurveLines skipped: {result.CurveLineSkipped}");

            // Empty entries are dropped and duplicates merged, so a note raised for several levels
            // is listed once.
            var skipMessages = result.SkipMessages
                .Where(m => !string.IsNullOrEmpty(m))
                .Distinct()
                .ToList();
            if (skipMessages.Count > 0)
            {
                sb.AppendLine();
                // At most 20 messages are listed; with 25, the header reads "25, first 20 shown"
                // and a last line reports 5 more.
                sb.AppendLine(skipMessages.Count <= 20
                    ? $"Skip messages ({skipMessages.Count}):"
                    : $"Skip messages ({skipMessages.Count}, first 20 shown):");
                foreach (var msg in skipMessages.Take(20))
                {
                    sb.AppendLine("  - " + msg);
                }
                if (skipMessages.Count > 20)
                    sb.AppendLine($"  … {skipMessages.Count - 20} more (see Summary-Report for full list).");
            }

            // The call is modal and returns only after the user closes the dialog.
            MessageBox.Show(sb.ToString(), "Generate Framing Plans — Summary",
                            MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
