/*
 * Window that wraps the PageHost control and forwards the 3D action, the external selection calls
 * and forced redraws to it.
 */
using System;
using System.Windows;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansWindow : Window
    {
        public StructurePlansWindow()
        {
            InitializeComponent();

            // Tears down the hosted page once the window has closed.
            Closed += (_, _) => PageHost.Teardown();
        }

        public Action? Open3DAction
        {
            get => PageHost.Open3DAction;
            set => PageHost.Open3DAction = value;
        }

        public void SetExternalSelection(string type, string id)
        {
            PageHost.SetExternalSelection(type, id);
        }

        public void ClearExternalSelection()
        {
            PageHost.ClearExternalSelection();
        }

        public void ForceDrawPlan()
        {
            PageHost.ForceDrawPlan();
        }
    }
}
