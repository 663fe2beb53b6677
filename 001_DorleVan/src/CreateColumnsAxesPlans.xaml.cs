/*
 * Drives a Revit dialog that creates or reuses one floor plan per selected level and then cleans
 * up the annotations in each plan. The constructor fills the scale, template, naming and level
 * controls from fixed lists and the open document. Create_Click checks the input, turns the chosen
 * scale and naming mode into values, and passes them to ExecuteCreate. ExecuteCreate runs every
 * level inside one outer transaction, with its own sub-transaction per level, and counts the
 * results in a CreateResult. ShowCreateSummary turns those counts into one message box.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class CreateColumnsAxesPlans : Window
    {
        /// <summary>
        /// Document shared by the loaders and the create handler. It is set once in the
        /// constructor, before any loader runs.
        /// </summary>
        private readonly Document _doc;

        public CreateColumnsAxesPlans(Document doc)
        {
            // InitializeComponent must run first so the named controls exist. _doc must be set
            // before the loaders, because they read it.
            InitializeComponent();
            _doc = doc;

            LoadScales();
            LoadTemplates();
            LoadNamingModes();
            LoadRevitLevels();
        }

        private void LoadScales()
        {
            // Each entry ends in ":N". Create_Click reads N back as the scale, so new entries must
            // keep that form.
            ScaleComboBox.ItemsSource = new List<string>
            {
                "Estala General 1:20",
                "Estala General 1:50",
                "Estala General 1:100",
                "Estala General 1:200",
                "Estala General 1:250"
            };
            // Index 2 preselects the 1:100 entry.
            ScaleComboBox.SelectedIndex = 2;
        }

        private void LoadTemplates()
        {
            var tvc = new ViewTemplateCollector(_doc);
            var templates = tvc.GetFloorPlanTemplates();
            TemplateComboBox.ItemsSource = templates;
            TemplateComboBox.DisplayMemberPath = "Name";

            // A negative index leaves no template selected. Create_Click then passes a null
            // template, because the "as View" cast yields null.
            int defaultIdx = DefaultViewTemplateMatcher.GetPreferredTemplateIndex(templates.Select(t => t.Name).ToList());
            if (defaultIdx >= 0)
                TemplateComboBox.SelectedIndex = defaultIdx;
        }

        private void LoadNamingModes()
        {
            // Index 1 is the only mode that enables the custom pattern box and reads its text. Any
            // other index uses the fixed name.
            NamingModeComboBox.ItemsSource = new List<string>
            {
                "Estandar DorleVan (ModificEstalasLuminarias)",
                "Prefijo del nivel (ModificEstalasLuminarias [L-001])"
            };
            NamingModeComboBox.SelectedIndex = 0;
        }

        private void LoadRevitLevels()
        {
            // Clearing first keeps a reload from adding duplicate boxes.
            LevelsPanel.Children.Clear();
            var lc = new LevelCollector(_doc);
            var levels = lc.GetLevels();

            foreach (var lv in levels)
            {
                // Tag holds the Level itself so Create_Click can recover it without looking it up
                // by name.
                var cb = new CheckBox
                {
                    Content = lv.Name,
                    Margin = new Thickness(2),
                    Tag = lv
                };
                // A resource reference, not a fixed brush, so the text colour follows any later
                // change to the ThemeText resource.
                cb.SetResourceReference(CheckBox.ForegroundProperty, "ThemeText");
                LevelsPanel.Children.Add(cb);
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var child in LevelsPanel.Children.OfType<CheckBox>())
                child.IsChecked = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var child in LevelsPanel.Children.OfType<CheckBox>())
                child.IsChecked = false;
        }

        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire before the text box field is assigned. The guard avoids a
            // null dereference at that moment.
            if (NamingPatternTextBox == null) return;
            NamingPatternTextBox.IsEnabled = NamingModeComboBox.SelectedIndex == 1;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // Reads the Level back from each checked box's Tag and drops any box whose Tag is not
            // a Level.
            var selectedLevels = LevelsPanel.Children.OfType<CheckBox>()
                .Where(c => c.IsChecked == true)
                .Select(c => c.Tag as Level)
                .Where(el => el != null)
                .ToList();

            if (!selectedLevels.Any())
            {
                MessageBox.Show(
                    "Por favor seleccione al menos un nivel.",
                    "Estala - Validacion",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (ScaleComboBox.SelectedItem == null)
            {
                MessageBox.Show(
                    "Por favor seleccione una escala.",
                    "Estala - Validacion",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The text after the colon becomes the scale. For example, "Estala General 1:100"
            // splits into "Estala General 1" and "100", which gives 100.
            int scale = int.Parse(ScaleComboBox.SelectedItem.ToString().Split(':')[1]);
            View template = TemplateComboBox.SelectedItem as View;
            // A pattern without "{0}" falls back to the fixed name. The same happens to an empty
            // custom text, which lacks the placeholder once trimmed.
            string pattern = NamingModeComboBox.SelectedIndex == 1 ? NamingPatternTextBox.Text.Trim() : "ModificEstalasLuminarias";
            if (!pattern.Contains("{0}"))
                pattern = "ModificEstalasLuminarias";

            // A null result means ExecuteCreate has already shown its own error, so no summary
            // follows.
            var result = ExecuteCreate(_doc, selectedLevels, scale, template, pattern);
            if (result != null)
                ShowCreateSummary(result);

            // The window closes whether the run succeeded, partly failed or never started.
            Close();
        }

        /// <summary>
        /// Crea o reutiliza las plantas de los niveles seleccionados en el documento
        /// actual y devuelve el resumen.
        /// Devuelve null si no se pudo iniciar (p. ej. no hay familia de vista de planta).
        /// </summary>
        public static CreateResult ExecuteCreate(Document doc,
            IList<Level> selectedLevels, int scale, View template, string pattern)
        {
            // The plan view family type is looked up before any transaction opens. With no type,
            // the method returns without changing the document.
            var vcService = new ViewCreatorService(doc);
            ViewFamilyType vft = vcService.GetFloorPlanType();
            if (vft == null)
            {
                MessageBox.Show(
                    "No se encontro un tipo de familia de vista de planta.",
                    "Estala - Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return null;
            }

            // TotalLevels counts the requested levels up front. CreatedViews plus ReusedViews can
            // therefore be lower when a level fails.
            var result = new CreateResult { TotalLevels = selectedLevels.Count };

            using (Transaction trans = new Transaction(doc, "Estala - Creacion: crear planas"))
            {
                trans.Start();

                var tagService = new TagService(doc);
                var dimService = new DimensionService(doc);
                // The set of existing view names, which grows as views are created. Each new
                // plan's unique name is then checked against names taken earlier in the same run.
                var knownNames = vcService.GetAllViewNames();

                foreach (Level lv in selectedLevels)
                {
                    string desired = ViewCreatorService.PlanName(pattern, lv.Name);
                    var planResult = vcService.FindExistingPlan(lv, desired);

                    // Added before the sub-transaction, so these annotations are counted even when
                    // that level later fails.
                    result.TotalAnnotations += planResult.Annotations;

                    bool reused = planResult.Plan != null;
                    // A reused plan keeps its current name. A new plan gets a name from
                    // GetUniqueViewName, which may differ from the desired one.
                    string finalName = reused ? planResult.Plan.Name : vcService.GetUniqueViewName(desired, knownNames);
                    // The case-insensitive comparison flags a new plan as renamed only when the
                    // unique name differs by more than letter case. For example, desired "Planta"
                    // and final "Planta (2)" count as renamed, while "planta" does not.
                    bool renamed = !reused && !string.Equals(finalName, desired, StringComparison.OrdinalIgnoreCase);

                    // Collects creation warnings for this level only. They are copied into the
                    // result only if the level commits.
                    var warningSink = new List<string>();

                    // One sub-transaction per level lets one level fail and roll back without
                    // undoing the levels already done in the outer transaction.
                    using (SubTransaction subTrans = new SubTransaction(doc))
                    {
                        try
                        {
                            subTrans.Start();

                            // Una planta que ya existe se reusa (sin tocar su nombre); la que
                            // se crea lleva el nombre ya verificado como libre.
                            ViewPlan newPlan = reused
                                ? planResult.Plan
                                : vcService.CreatePlanFromLevel(vft, lv, template, scale, finalName, warningSink);

                            // Regenerar antes de limpiar las anotaciones.
                            doc.Regenerate();

                            // Tag cleanup runs before the slope dimension removal. Both work on
                            // the same plan, whether it was new or reused.
                            var tagCleanResult = tagService.RemoveExtraTags(newPlan);
                            var dimDeleted = dimService.DeleteSlope(newPlan);

                            // A commit that returns any status other than Committed is reported as
                            // an error with the level name. Nothing about that level is counted as
                            // done.
                            var status = subTrans.Commit();
                            if (status != TransactionStatus.Committed)
                                result.Errors.Add($"{lv.Name}: {status}");
                            else
                            {
                                if (reused)
                                    result.ReusedViews++;
                                else
                                {
                                    // The name is marked as taken only after a successful commit.
                                    // A rolled-back plan's name stays free for later levels.
                                    knownNames.Add(finalName);
                                    result.CreatedViews++;
                                    if (renamed) result.RenamedDueConflict++;
                                }

                                result.Warnings.AddRange(warningSink);
                                AccumulateAnnotations(result, tagCleanResult, dimDeleted);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rolls back only if the sub-transaction is still open. A failure
                            // after Commit, or before Start took effect, would otherwise throw
                            // again here.
                            if (subTrans.GetStatus() == TransactionStatus.Started)
                                subTrans.RollBack();
                            // Only the first line of the exception message is kept, so one level's
                            // error stays a single line in the summary.
                            result.Errors.Add("[Transaccion fallida] " + lv.Name + ": " +
                                ex.Message.Split('\n')[0]);
                        }
                    }
                }

                // Every committed sub-transaction still depends on this outer commit. If it does
                // not return Committed, the status text is stored, and the summary then reports
                // only that failure.
                var mainStatus = trans.Commit();
                if (mainStatus != TransactionStatus.Committed)
                    result.MainTransError = mainStatus.ToString();
            }

            return result;
        }

        /// <summary>
        /// Adds one level's tag and dimension counts into the running totals. AnyTransError only
        /// ever turns on, so one failing level marks the whole run.
        /// </summary>
        private static void AccumulateAnnotations(CreateResult result, TagService.CleanResult tagResult, DimensionService.DeleteResult dimResult)
        {
            result.TagsHost += tagResult.Host;
            result.TagsDeleted += tagResult.Deleted;
            result.TagsHostSlabs += tagResult.HostSlabs;
            result.TagsOutsideCut += tagResult.OutsideCutTags;
            result.TagsKept += tagResult.KeptTags;
            if (tagResult.TransactionError) result.AnyTransError = true;
            result.Warnings.AddRange(tagResult.Errors);

            result.AlignedScanned += dimResult.AlignedScanned;
            result.AlignedDeleted += dimResult.AlignedDeleted;
            result.AlignedKept += dimResult.AlignedKept;
            result.SlopeDeleted += dimResult.SlopeDeleted;
            result.SlopeKept += dimResult.SlopeKept;
            result.SlopePinned += dimResult.SlopePinned;
            result.SlopeInGroup += dimResult.SlopeInGroup;
            result.SlopeDependent += dimResult.SlopeDependent;
            result.VerticalKept += dimResult.VerticalKept;
            result.AngularKept += dimResult.AngularKept;
            result.ArcKept += dimResult.ArcKept;
            result.ScanErrors += dimResult.ScanErrors;
            result.SpotKept += dimResult.SpotKept;
            result.SlopeNoReference += dimResult.SlopeNoReference;
            result.Warnings.AddRange(dimResult.Errors);
        }

        public static void ShowCreateSummary(CreateResult result)
        {
            // A failed outer commit makes every count unreliable, so the summary stops after the
            // error.
            if (result.MainTransError != null)
            {
                MessageBox.Show(
                    $"Transaccion principal fallo: {result.MainTransError}",
                    "Estala - Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // t counts all slope dimensions found, deleted or kept. For example, 3 deleted and 2
            // kept gives "Detectadas: 5".
            int t = result.SlopeDeleted + result.SlopeKept;
            // v sums every dimension kind that is kept without a delete decision, plus read
            // errors. The whole block below is skipped when v is 0.
            int v = result.VerticalKept + result.AngularKept + result.ArcKept + result.ScanErrors + result.SpotKept;
            var sb = new StringBuilder();
            sb.AppendLine($"Procesadas: {result.CreatedViews} creadas, {result.ReusedViews} reutilizadas");
            sb.AppendLine();
            sb.AppendLine("Vistas:");
            sb.AppendLine($"  Niveles seleccionados: {result.TotalLevels}");
            sb.AppendLine($"  Creadas:               {result.CreatedViews}");
            sb.AppendLine($"  Existentes reutilizadas: {result.ReusedViews}");
            if (result.RenamedDueConflict > 0)
                sb.AppendLine($"  Creadas con nombre propio por conflicto: {result.RenamedDueConflict} (nombre en uso)");
            if (result.TotalAnnotations > 0)
                sb.AppendLine($"  Anotaciones revisadas: {result.TotalAnnotations}");
            sb.AppendLine();
            sb.AppendLine("Anotaciones existentes:");
            sb.AppendLine($"  Tags en elemento host: {result.TagsHost}");
            if (result.TagsDeleted > 0)
                sb.AppendLine($"  Tags eliminados:       {result.TagsDeleted} (sin elemento host)");
            sb.AppendLine($"  Hosts slabs detectados:  {result.TagsHostSlabs}");
            if (result.AnyTransError)
                sb.AppendLine($"  Errores de la transaccion al eliminar tags");
            if (result.TagsOutsideCut > 0)
                sb.AppendLine($"  Tags fuera de corte detectados: {result.TagsOutsideCut}");
            if (result.TagsKept > 0)
                sb.AppendLine($"  Tags conservados en host:     {result.TagsKept}");

            sb.AppendLine();
            sb.AppendLine("Cotas alineadas:");
            sb.AppendLine($"  Revisadas:             {result.AlignedScanned}");
            sb.AppendLine($"  Eliminadas:            {result.AlignedDeleted}");
            sb.AppendLine($"  Conservadas:           {result.AlignedKept}");
            sb.AppendLine();
            sb.AppendLine("Cotas de pendiente:");
            sb.AppendLine($"  Eliminadas:            {result.SlopeDeleted}");
            sb.AppendLine($"  Conservadas:           {result.SlopeKept}");
            sb.AppendLine($"  Detectadas:            {t}");
            if (result.SlopeNoReference > 0)
                sb.AppendLine($"  Sin referencia:        {result.SlopeNoReference}");
            if (result.SlopePinned > 0)
                sb.AppendLine($"  Fijadas:               {result.SlopePinned}");
            if (result.SlopeInGroup > 0)
                sb.AppendLine($"  En grupos:             {result.SlopeInGroup}");
            if (result.SlopeDependent > 0)
                sb.AppendLine($"  Dependientes:          {result.SlopeDependent}");

            if (v > 0)
            {
                sb.AppendLine($"Verticales/Angulares (blindadas): {v}");
                if (result.VerticalKept > 0)
                    sb.AppendLine($"  Verticales:            {result.VerticalKept}");
                if (result.AngularKept > 0)
                    sb.AppendLine($"  Angulares:             {result.AngularKept}");
                if (result.ArcKept > 0)
                    sb.AppendLine($"  De arco:               {result.ArcKept}");
                if (result.SpotKept > 0)
                    sb.AppendLine($"  Puntuales:             {result.SpotKept}");
                if (result.ScanErrors > 0)
                    sb.AppendLine($"  Errores de lectura:    {result.ScanErrors}");
            }

            if (result.Errors.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"Errores ({result.Errors.Count}):");
                foreach (string err in result.Errors)
                    sb.AppendLine($"  {err}");
            }

            // Warnings are made unique with Distinct, which keeps the first copy of each and its
            // order. At most 10 are shown. For example, 13 unique warnings show the first 10 and
            // then "... y 3 mas".
            var uniqueWarnings = result.Warnings.Distinct().ToList();
            if (uniqueWarnings.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"Advertencias ({uniqueWarnings.Count}):");
                foreach (string wr in uniqueWarnings.Take(10))
                    sb.AppendLine($"  {wr}");
                if (uniqueWarnings.Count > 10)
                    sb.AppendLine($"  ... y {uniqueWarnings.Count - 10} mas");
            }

            // The warning icon appears when any level error or dimension read error occurred.
            // Otherwise the box uses the information icon.
            var icon = result.Errors.Any() || result.ScanErrors > 0
                ? MessageBoxImage.Warning
                : MessageBoxImage.Information;

            MessageBox.Show(sb.ToString(), "Estala", MessageBoxButton.OK, icon);
        }

        /// <summary>
        /// Counters filled in by ExecuteCreate and AccumulateAnnotations and read only by
        /// ShowCreateSummary. MainTransError stays null unless the outer commit fails.
        /// </summary>
        public class CreateResult
        {
            public int TotalLevels;
            public int CreatedViews;
            public int ReusedViews;
            public int RenamedDueConflict;
            public int TotalAnnotations;
            public string MainTransError;
            public int TagsHost;
            public int TagsDeleted;
            public int TagsHostSlabs;
            public int TagsOutsideCut;
            public int TagsKept;
            public int SlopeNoReference;
            public int AlignedScanned;
            public int AlignedDeleted;
            public int AlignedKept;
            public int SlopeDeleted;
            public int SlopeKept;
            public int SlopePinned;
            public int SlopeInGroup;
            public int SlopeDependent;
            public int VerticalKept;
            public int AngularKept;
            public int ArcKept;
            public int ScanErrors;
            public int SpotKept;
            public bool AnyTransError;
            /// <summary>
            /// Both lists start empty, so callers can add to them and enumerate them without null
            /// checks.
            /// </summary>
            public List<string> Warnings = new List<string>();
            public List<string> Errors = new List<string>();
        }
    }
}
