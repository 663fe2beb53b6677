/*
 * Window for building beam selections in Revit and ETABS and applying the ETABS selection to the
 * Revit document. Revit picks go into SelectionSync.RevitSelectedBeams, and ETABS picks are
 * appended to both SelectionSync.EtabsSelectedFrames and EtabsBeamNames. The apply button passes
 * the document to SelectionSync.ApplyEtabsSelection. Because these lists live on SelectionSync,
 * the counts shown at construction and after each pick are cumulative until Clear empties all
 * three.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CsiAPIv1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DorleVan
{
    public partial class SyncModel : Window
    {
        private UIDocument _uiDoc;
        private Document _doc;
        private EtabsConnector _connector;

        public SyncModel(UIDocument uiDoc)
        {
            InitializeComponent();
            _uiDoc = uiDoc;
            _doc = _uiDoc.Document;
            // The comparison views read the document from RevitContext, so it is stored here.
            RevitContext.UIDocument = _uiDoc;

            _connector = new EtabsConnector();

            UpdateRevitBeamCount();
            UpdateEtabsBeamCount();
        }

        private void UpdateRevitBeamCount()
        {
            int count = SelectionSync.RevitSelectedBeams.Count;
            RevitBeamCountText.Text = $"Revit Beams: {count}";
        }

        private void UpdateEtabsBeamCount()
        {
            int count = SelectionSync.EtabsBeamNames.Count;
            EtabsBeamCountText.Text = $"ETABS Beams: {count}";
        }

        private void AddRevitBeam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
                // This dialog is closed and the main window hidden before
                // SelectionSync.SelectRevitBeams runs. MainWindow.Open then brings the main window
                // back on both the normal and the error path.
                if (Owner is MainWindow mw) mw.Hide();
                SelectionSync.SelectRevitBeams();

                if (SelectionSync.RevitSelectedBeams.Count == 0)
                {
                    MessageBox.Show("No beam selected.");
                }
                else
                {
                    MessageBox.Show($"Revit: {SelectionSync.RevitSelectedBeams.Count} beam(s) selected.");
                }
                UpdateRevitBeamCount();
                MainWindow.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while selecting in Revit: " + ex.Message);
                MainWindow.Open();
            }
        }

        private void AddEtabsBeam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting needs a live ETABS object, so a null GlobalEtabsObject stops before a
                // connector is created.
                if (EtabsConnector.GlobalEtabsObject == null)
                {
                    MessageBox.Show("Please connect to ETABS first.");
                    return;
                }

                var connector = new EtabsConnector();
                var etabsNames = connector.GetSelectedBeamNames(); // Select on ETABS

                if (etabsNames.Count == 0)
                {
                    MessageBox.Show("No beam selected in ETABS.");
                    return;
                }

                // Append to cumulative lists
                SelectionSync.EtabsSelectedFrames.AddRange(etabsNames);
                // Names are appended without checking for duplicates, so picking the same beam
                // twice lists it twice and raises the count by two.
                SelectionSync.EtabsBeamNames.AddRange(etabsNames);

                string selectedNames = string.Join(Environment.NewLine, SelectionSync.EtabsBeamNames);
                MessageBox.Show("ETABS Selected Beams (cumulative):" + selectedNames);

                UpdateEtabsBeamCount();
                connector.Release();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while selecting frame in ETABS: " + ex.Message);
            }
        }

        private void ApplyEtabsBeamsSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectionSync.ApplyEtabsSelection(_doc);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in synchronization: " + ex.Message);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true reports success to a ShowDialog caller.
            DialogResult = true;
            Close();
        }

        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            SelectionSync.RevitSelectedBeams.Clear();
            SelectionSync.EtabsSelectedFrames.Clear();
            SelectionSync.EtabsBeamNames.Clear();

            // The counts are written as 0 directly, since all three lists were just emptied.
            RevitBeamCountText.Text = "Revit Selected: 0";
            EtabsBeamCountText.Text = "ETABS Selected: 0";

            MessageBox.Show("📦 Selection list cleared!", "Information");
        }
    }
}
