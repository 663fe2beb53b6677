namespace WizardControl
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class WizardPanel : global::System.Windows.Forms.UserControl
    {
        private global::System.ComponentModel.IContainer components;

        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (m_UIPanels != null)
                {
                    foreach (global::System.Windows.Forms.Panel P in m_UIPanels)
                        P.Dispose();
                }
                m_UIPanels = null;
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WizardPanel
            // 
            this.BackColor = global::System.Drawing.Color.FromArgb(((int)(255)), ((int)(128)), ((int)(128)));
            this.Name = "WizardPanel";
            this.Size = new global::System.Drawing.Size(429, 247);
            this.ResumeLayout(false);
        }
    }
}
