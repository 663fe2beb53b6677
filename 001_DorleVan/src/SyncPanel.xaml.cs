/*
 * Lets the user gather beams picked in Revit and frames picked in ETABS into the shared static
 * lists on SelectionSync, show how many each side holds, push the ETABS selection onto the open
 * Revit document, and empty everything again. Each handler checks its host first: Revit picking
 * and applying need a Revit document, and ETABS picking needs EtabsConnector.GlobalEtabsObject.
 * The two count labels are always rebuilt from the shared lists, so they reflect whatever those
 * lists hold, not only what this panel added.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using ETABSv1;

namespace DorleVan
{
    public partial class SyncPanel : UserControl
    {
        private EtabsConnector _connector;

        public SyncPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the control is loaded; because the counts are read from static lists,
        /// selections made before a reload still show up here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Örneği başlat
            _connector = new EtabsConnector();

            // Her bir buton için ayrı sayı takip et
            UpdateRevitBeamCount();
            UpdateEtabsBeamCount();
        }

        // --------------------------
        // Revit Panel Fonksiyonları
        // --------------------------

        private void UpdateRevitBeamCount()
        {
            // Label text is the localized prefix followed by the current list size, e.g. prefix
            // plus "4" when four beams are held.
            RevitBeamCountText.Text = $"{AppLocalization.T(AppText.SciSelectedSuffix)}{SelectionSync.RevitSelectedBeams.Count}";
        }

        private void UpdateEtabsBeamCount()
        {
            EtabsBeamCountText.Text = $"{AppLocalization.T(AppText.SciSelectedSuffix)}{SelectionSync.EtabsSelectedFrames.Count}";
        }

        /// <summary>
        /// The window lookup happens before the try so the catch block can show the window again.
        /// </summary>
        private void AddRevitBeam_Click(object sender, RoutedEventArgs e)
        {
            // Paneli bul
            var parentPanel = Window.GetWindow(this);

            try
            {
                // This check returns before the window is hidden, so the panel stays visible when
                // no Revit document is open.
                if (RevitContext.UIDocument == null)
                {
                    MessageBox.Show(AppLocalization.T(AppText.SciError1), AppLocalization.T(AppText.SciWarningTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The panel window is hidden so the user can reach the Revit view while
                // SelectRevitBeams waits for the pick.
                if (parentPanel != null)
                    parentPanel.Hide();

                SelectionSync.SelectRevitBeams();

                // An empty pick still falls through to the count update and the call that shows
                // the window again.
                if (SelectionSync.RevitSelectedBeams.Count == 0)
                {
                    MessageBox.Show(AppLocalization.T(AppText.SciWarning1), AppLocalization.T(AppText.SciInfoTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show($"{AppLocalization.T(AppText.SciSuccess1)}{SelectionSync.RevitSelectedBeams.Count}{AppLocalization.T(AppText.SciSuccess1Suffix)}",
                                    AppLocalization.T(AppText.SciSuccess1Title),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                }

                // Sayıyı güncelle
                UpdateRevitBeamCount();

                if (parentPanel != null)
                    parentPanel.Show();
            }
            catch (Exception ex)
            {
                // Shows the window again after a failure, so an exception during picking does not
                // leave the panel hidden.
                if (parentPanel != null)
                    parentPanel.Show();

                MessageBox.Show(AppLocalization.T(AppText.SciError2) + ex.Message,
                                AppLocalization.T(AppText.SciError2Title),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        // --------------------------
        // ETABS Panel Fonksiyonları
        // --------------------------

        private void AddEtabsBeam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (EtabsConnector.GlobalEtabsObject == null)
                {
                    MessageBox.Show(AppLocalization.T(AppText.SciError3), AppLocalization.T(AppText.SciWarningTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                EtabsConnector etabsConnector = new EtabsConnector();
                List<string> tempNames = etabsConnector.GetSelectedBeamNames();

                // Returning here leaves both ETABS lists and the count label unchanged.
                if (tempNames.Count == 0)
                {
                    MessageBox.Show(AppLocalization.T(AppText.SciWarning2), AppLocalization.T(AppText.SciInfoTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Geçici listeye ekle
                SelectionSync.EtabsBeamNames.AddRange(tempNames);
                SelectionSync.EtabsSelectedFrames.AddRange(tempNames);

                // Kullanıcıya isimleri göster
                string allNames = string.Join(Environment.NewLine, SelectionSync.EtabsSelectedFrames);
                MessageBox.Show(AppLocalization.T(AppText.SciSuccess2) + allNames,
                                AppLocalization.T(AppText.SciSuccess2Title),
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);

                UpdateEtabsBeamCount();
                etabsConnector.Release();
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppLocalization.T(AppText.SciError4) + ex.Message,
                                AppLocalization.T(AppText.SciError4Title),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }
        private void ApplyEtabsBeamsSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The null-conditional yields a null document when there is no UIDocument, so one
                // check covers both cases.
                var doc = RevitContext.UIDocument?.Document;
                if (doc == null)
                {
                    MessageBox.Show(AppLocalization.T(AppText.SciError5), AppLocalization.T(AppText.SciWarningTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Reads the ETABS names already collected in SelectionSync; nothing here checks
                // that the lists are non-empty.
                SelectionSync.ApplyEtabsSelection(doc);
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppLocalization.T(AppText.SciError6) + ex.Message,
                    AppLocalization.T(AppText.SciError6Title),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            // Revit ve ETABS listelerini temizle
            SelectionSync.RevitSelectedBeams.Clear();
            // All three shared lists are emptied, including EtabsBeamNames, which no label shows.
            SelectionSync.EtabsBeamNames.Clear();
            SelectionSync.EtabsSelectedFrames.Clear();

            // Ekranda gösterilen sayıları sıfırla
            RevitBeamCountText.Text = $"{AppLocalization.T(AppText.SciSelectedSuffix)}0";
            EtabsBeamCountText.Text = $"{AppLocalization.T(AppText.SciSelectedSuffix)}0";

            MessageBox.Show(AppLocalization.T(AppText.SciSuccess3),
                            AppLocalization.T(AppText.SciInfoTitle),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }

    }
}
