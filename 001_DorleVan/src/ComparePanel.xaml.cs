/*
 * User-control version of the beam comparison that embeds its results instead of opening a window.
 * It runs the same BeamComparer steps and result-line parsing as the comparison window, then shows
 * the rows in the embedded BeamReportView. Where a beam's size is not found, it shows "—" in place
 * of N/A. A comparison makes the view visible, and the view's CloseRequested event collapses it
 * again.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class ComparePanel : UserControl
    {
        public ComparePanel()
        {
            InitializeComponent();
            // Closing the report only collapses the embedded view, so the panel itself stays in
            // place.
            BeamReportView.CloseRequested += (s, e) => { BeamReportView.Visibility = Visibility.Collapsed; };
        }

        private void CompareBeams_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The document is read at click time, so a missing Revit UIDocument or ETABS model
                // stops here with a warning.
                var doc = RevitContext.UIDocument?.Document;
                if (doc == null || EtabsConnector.GlobalSapModel == null)
                {
                    MessageBox.Show("Revit and ETABS must both be connected before comparing.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var comparer = new BeamComparer();
                comparer.AssignDocument(doc);
                comparer.AssignEtabsModel(EtabsConnector.GlobalSapModel);

                // RunComparison runs only after both Assign calls, since the parsing below reads
                // the comparer's RevitBeams and EtabsBeams lists.
                List<string> rawResults = comparer.RunComparison(0.1);
                List<BeamReportItem> reportData = new List<BeamReportItem>();

                foreach (string r in rawResults)
                {
                    if (r.StartsWith("❌") || r.StartsWith("✅"))
                    {
                        bool isOk = r.StartsWith("✅");
                        // For example, "❌ B7 | ..." splits to "❌ B7 ", loses the mark and space,
                        // and trims to "B7", which is then matched against UniqueName.
                        string bName = r.Split('|')[0].Replace(isOk ? "✅ " : "❌ ", "").Trim();
                        var revitBeam = comparer.RevitBeams.FirstOrDefault(app => app.UniqueName == bName);
                        var etabsBeam = comparer.EtabsBeams.FirstOrDefault(cls => cls.UniqueName == bName);

                        reportData.Add(new BeamReportItem
                        {
                            Beam = bName,
                            Revit = revitBeam != null ? $"{revitBeam.Width:F2}×{revitBeam.Height:F2}" : "—",
                            Etabs = etabsBeam != null ? $"{etabsBeam.Width:F2}×{etabsBeam.Height:F2}" : "—",
                            Status = isOk ? "MATCH" : "MISMATCH"
                        });
                    }
                    else if (r.StartsWith("⚠️"))
                    {
                        // The ⚠️ line minus its mark is the whole name, and only ETABS is searched
                        // because the Revit column is reported as Missing.
                        string bName = r.Replace("⚠️ ", "").Trim();
                        var etabsBeam = comparer.EtabsBeams.FirstOrDefault(app => app.UniqueName == bName);

                        reportData.Add(new BeamReportItem
                        {
                            Beam = bName,
                            Revit = "Missing",
                            Etabs = etabsBeam != null ? $"{etabsBeam.Width:F2}×{etabsBeam.Height:F2}" : "—",
                            Status = "MISSING"
                        });
                    }
                }

                // Results are loaded before the view is made visible.
                BeamReportView.ShowResults(reportData);
                BeamReportView.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while comparing: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
