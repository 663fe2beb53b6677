/*
 * Shows a sequence of panels one at a time by docking them all to fill the control and bringing
 * the active one to the front. Setting UIPanels replaces the child controls and hooks each panel's
 * Disposed event, so PanelDisposed can drop a disposed panel from the array. StartWizard resets to
 * the first panel. NextUI and PreviosUI raise OnNextUI or OnPrevUI with the current index and
 * panel, and they move only if the handler leaves CanMoveNextUI true. While no panels are set,
 * OnPaint draws usage text and each navigation method returns at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WizardControl
{
    [DefaultEvent("OnNextUI")]
    public partial class WizardPanel: UserControl
    {
        
        /// <summary>
        /// Handlers receive the same OnUIChangeEventArgs instance that the navigation method checks
        /// afterwards, so setting CanMoveNextUI to false there cancels the move.
        /// </summary>
        public delegate void OnNextUIEventHandler(OnUIChangeEventArgs e);
        public delegate void OnPrevUIEventHandler(OnUIChangeEventArgs e);
        
        public event OnNextUIEventHandler OnNextUI;
        public event OnPrevUIEventHandler OnPrevUI;

        public WizardPanel()
        {
            InitializeComponent();
        }

        #region Properties

        [Browsable(true)]
        [ImmutableObject(true)]
        public Panel[] UIPanels
        {
            get
            {
                return m_UIPanels;
            }
            set
            {
                // A null value leaves the current panels and controls untouched. An empty array
                // clears the field but keeps the existing child controls.
                if (value == null)
                {
                    //do nothing
                }
                else if (value.Length <= 0)
                    m_UIPanels = null;
                else
                {
                    m_UIPanels = value;

                    if (m_UIPanels != null)
                    {
                        //clear current controls
                        Controls.Clear();
                        
                        // Every panel fills the whole control, so only the front-most one is
                        // visible, and the array order is the navigation order.
                        foreach (Panel P in m_UIPanels)
                        {
                            //create events for resetting m_UIPanels array when panel has disposed
                            P.Dock = DockStyle.Fill;
                            P.AutoScroll = true;
                            P.BackColor = Color.FromKnownColor(KnownColor.Control);
                            P.Disposed += new EventHandler(this.PanelDisposed);

                            //add panel to controls collection
                            Controls.Add(P);
                        }
                    }
                }
            }
        }

        #endregion

        //used for drawing design sign
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The guide text appears only while no panels are set, such as at design time before
            // UIPanels is filled.
            if(m_UIPanels == null)
            {
                Graphics G = e.Graphics;
                Font DrawingFont = new Font("Verdana", 10);
                Rectangle R = new Rectangle(0, 0, this.Width, this.Height);
                string Text = "Wizard Control" + Environment.NewLine;
                Text += "Author Jane Doe (jane.doe@mail.example)" +
                    Environment.NewLine +
                    Environment.NewLine;
                Text += "At Design Time"+Environment.NewLine;
                Text += "Use UIPanels property to add new user interface"+Environment.NewLine+Environment.NewLine;
                Text += "Inorder to navigate through your UI, select top most Panel right click and select send to back item to see next panel" + Environment.NewLine + Environment.NewLine;
                Text += "At Run Time" + Environment.NewLine;
                Text += "Use NextUI, PreviousUI functions and OnNextUI, OnPrevUI events to change behaviour of your control" + Environment.NewLine + Environment.NewLine;
                Text += "Do not modify UIPanels property on runtime!!!";
                G.DrawString(Text, DrawingFont, Brushes.MistyRose, R, StringFormat.GenericDefault);
                DrawingFont.Dispose();
            }
        }

        #region Panel Events

        //when a panel disposed, the ui panels array cannot be used.
        //thus we need to remove reference of the panel
        void PanelDisposed(object sender,EventArgs e)
        {
            Panel P = (Panel)sender;
            int Counter = 0;

            // A disposed panel that is no longer in the array, for example after UIPanels was
            // replaced, is ignored.
            if (m_UIPanels == null || Array.IndexOf(m_UIPanels, P) < 0)
            {
                //do nothing
            }
            else
            {
                // The copy is one element shorter and skips the disposed panel. For example,
                // panels [A,B,C] with B disposed become [A,C].
                Panel[] PanelArr = new Panel[m_UIPanels.Length - 1];

                //eliminate disposed one
                for(int K = 0; K<= (m_UIPanels.Length - 1); K++)
                {

                    if(m_UIPanels[K] != P)
                    {
                        PanelArr[Counter] = m_UIPanels[K];
                        Counter++;
                    }
                }

                // Removing the only remaining panel leaves null, which turns navigation off and
                // brings the design text back.
                if (PanelArr.Length <= 0)
                    PanelArr = null;

                //create panel array
                m_UIPanels = PanelArr;
            }
        }

        #endregion

        #region Public Methods

        //start ui ,back to first panel
        public void StartWizard()
        {
            // m_ActiveUIIndex is reset here, but m_ActiveUI stays null until this or a navigation
            // call assigns it.
            if (m_UIPanels == null)
                return;

            //back to first panel
            m_ActiveUIIndex = 0;
            m_ActiveUI = m_UIPanels[m_ActiveUIIndex];
            m_ActiveUI.BringToFront();
        }

        //navigate to next ui
        public void NextUI()
        {
            if (m_UIPanels == null)
            {
                return;
            }

            //call OnNextUI event
            OnUIChangeEventArgs E = new OnUIChangeEventArgs(m_ActiveUIIndex,m_ActiveUI);
            E.CanMoveNextUI = true;
            OnNextUIEventHandler eh = this.OnNextUI;
            if (eh != null)
                eh(E);

            // The move happens only if every handler left the flag true, because handlers share
            // this one args object.
            if (!E.CanMoveNextUI)
                return;

            m_ActiveUIIndex += 1;
            // At the last panel the event is still raised, but the index stays put. With 3 panels,
            // index 2 becomes 3 and is clamped back to 2, so that panel is brought to the front
            // again.
            if (m_ActiveUIIndex >= m_UIPanels.Length)
                m_ActiveUIIndex = m_UIPanels.Length - 1;
            
            m_ActiveUI = m_UIPanels[m_ActiveUIIndex];
            m_ActiveUI.BringToFront();
        }

        //navigate to previous ui
        public void PreviosUI()
        {
            if (m_UIPanels == null)
            {
                return;
            }

            //call OnPrevUI event
            OnUIChangeEventArgs E = new OnUIChangeEventArgs(m_ActiveUIIndex, m_ActiveUI);
            // Backward navigation uses the same CanMoveNextUI flag as forward navigation to let
            // handlers veto the step.
            E.CanMoveNextUI = true;
            OnPrevUIEventHandler eh = this.OnPrevUI;
            if (eh != null)
                eh(E);

            if (!E.CanMoveNextUI)
                return;

            m_ActiveUIIndex -= 1;
            // This clamps at the first panel, so index 0 becomes -1 and then returns to 0.
            if (m_ActiveUIIndex <= 0)
                m_ActiveUIIndex = 0;
                
            m_ActiveUI = m_UIPanels[m_ActiveUIIndex];
            m_ActiveUI.BringToFront();
        }

        #endregion

        #region Fields

        /// <summary>
        /// m_ActiveUIIndex starts at 0, and it is used to index m_UIPanels only after the null
        /// check in each navigation method.
        /// </summary>
        [Browsable(false)]
        Panel[] m_UIPanels;
        
        [Browsable(false)]
        Panel m_ActiveUI;
        
        [Browsable(false)]
        int m_ActiveUIIndex;

        #endregion
    }
}
