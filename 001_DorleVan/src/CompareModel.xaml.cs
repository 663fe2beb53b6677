/*
 * Window that compares beam sizes between the active Revit document and the connected ETABS model,
 * then shows the result in a modal ReportWindow. On the beam button it hands both models to a
 * BeamComparer and turns the comparer's text lines into BeamReportItem rows. The Revit document is
 * taken once in the constructor from RevitContext, while the ETABS model is read from
 * EtabsConnector.GlobalSapModel at click time.
 */
using Autodesk.Revit.DB;
using CsiAPIv1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class CompareModel : Window
    {
        private Document _doc;

        public CompareModel()
        {
            InitializeComponent();

            // گرفتن سند فعال Revit
            if (RevitContext.UIDocument != null)
            {
                _doc = RevitContext.UIDocument.Document;
            }
        }

        private void CompareBeams_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both models must be present, or the handler stops before a comparer is built.
                if (_doc == null || EtabsConnector.GlobalSapModel == null)
                {
                    MessageBox.Show("اشکال در بارگیری نرم افزارها!");
                    return;
                }

                // 1. ایجاد نمونه از کلاس مقایسه
                BeamComparer comparer = new BeamComparer();

                // 2. مقداردهی آبجکت‌های رویت و ایتبس به کلاس مقایسه‌گر
                comparer.AssignDocument(_doc);
                // Both models are assigned before RunComparison, which receives 0.1 and returns
                // the lines parsed below.
                comparer.AssignEtabsModel(EtabsConnector.GlobalSapModel);

                // 3. اجرای مقایسه و دریافت لیست برای نمایش
                List<string> rawResults = comparer.RunComparison(0.1);

                // تبدیل داده‌های خام به لیست آیتم‌های مدرن رابط کاربری
                List<BeamReportItem> reportData = new List<BeamReportItem>();
                // The leading mark decides each row: ✅ gives MATCH, ❌ gives MISMATCH and ⚠️ gives
                // MISSING, and any other line is skipped.
                foreach (string r in rawResults)
                {
                    if (r.StartsWith("❌") || r.StartsWith("✅"))
                    {
                        bool isOk = r.StartsWith("✅");
                        // The name is the text before the first '|' with its mark removed. For
                        // example, "✅ B12 | ..." becomes "✅ B12 ", then "B12 ", then "B12".
                        string bName = r.Split('|')[0].Replace(isOk ? "✅ " : "❌ ", "").Trim();

                        // Sizes are looked up by UniqueName in the comparer's lists after the run,
                        // and a name absent from a list shows N/A. F2 formatting turns 0.3 and 0.5
                        // into "0.30×0.50".
                        var revitBeam = comparer.RevitBeams.FirstOrDefault(app => app.UniqueName == bName);
                        var etabsBeam = comparer.EtabsBeams.FirstOrDefault(cls => cls.UniqueName == bName);

                        reportData.Add(new BeamReportItem
                        {
                            Beam = bName,
                            Revit = revitBeam != null ? $"{revitBeam.Width:F2}×{revitBeam.Height:F2}" : "N/A",
                            Etabs = etabsBeam != null ? $"{etabsBeam.Width:F2}×{etabsBeam.Height:F2}" : "N/A",
                            Status = isOk ? "MATCH" : "MISMATCH"
                        });
                    }
                    else if (r.StartsWith("⚠️"))
                    {
                        // The whole ⚠️ line without its mark is the name, and only ETABS is
                        // searched because the Revit side is fixed to Missing.
                        string bName = r.Replace("⚠️ ", "").Trim();
                        var etabsBeam = comparer.EtabsBeams.FirstOrDefault(app => app.UniqueName == bName);
                        reportData.Add(new BeamReportItem
                        {
                            Beam = bName,
                            Revit = "Missing",
                            Etabs = etabsBeam != null ? $"{etabsBeam.Width:F2}×{etabsBeam.Height:F2}" : "N/A",
                            Status = "MISSING"
                        });
                    }
                }

                // 4. نمایش گزارش در یک پنجره شناور
                ReportWindow rw = new ReportWindow(reportData);
                // Setting the owner before ShowDialog keeps the report modal over this window.
                rw.Owner = this; // تنظیم به عنوان والد
                ThemeManager.ApplyTheme(rw, ThemeManager.CurrentTheme);
                rw.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در اجرای مقایسه:\n" + ex.Message);
            }
        }

        private void CompareColumns_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("مقایسه ستون‌ها هنوز پیاده‌سازی نشده است.");
        }

        private void CompareWalls_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("مقایسه دیوارها هنوز پیاده‌سازی نشده است.");
        }

        private void UnderDevelopment_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
