/*
 * Runs a Windows Forms example that pages through three panels held by a WizardPanel, using Back
 * and Next buttons. The constructor builds the panels, gives them to the wizard, hooks OnNextUI so
 * the first panel cannot be left while the name box is blank, and then starts the wizard. After
 * each click, the form reports the wizard's first child in a status label and on the console. The
 * Next handler compares that child before and after NextUI to tell a refused move from a made one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WizardControl;

namespace WizardExample
{
    // A form with a WizardPanel of three panels and Back/Next buttons.
    // The first panel cannot be left while its name box is empty.
    public class WizardForm : Form
    {
        private readonly WizardPanel _wizard = new WizardPanel();
        private readonly TextBox _nameBox = new TextBox { Location = new Point(12, 40), Width = 200 };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 24 };

        public WizardForm()
        {
            Text = "WizardPanel example";
            ClientSize = new Size(440, 300);

            // Each panel's Name is the text ShowActive reports, and the Next handler tests for
            // "Step 1" by this exact string.
            var first = new Panel { Name = "Step 1" };
            first.Controls.Add(new Label { Text = "Step 1: your name", Location = new Point(12, 12), AutoSize = true });
            first.Controls.Add(_nameBox);
            var second = new Panel { Name = "Step 2" };
            second.Controls.Add(new Label { Text = "Step 2: go on", Location = new Point(12, 12), AutoSize = true });
            var third = new Panel { Name = "Step 3" };
            third.Controls.Add(new Label { Text = "Step 3: done", Location = new Point(12, 12), AutoSize = true });

            _wizard.Dock = DockStyle.Fill;
            _wizard.UIPanels = new[] { first, second, third };
            _wizard.OnNextUI += e =>
            {
                // Trimming makes a name of only spaces count as empty: "  " trims to length 0, so
                // the move is refused. This handler only ever clears the flag, and only on index
                // 0.
                if (e.ActiveUIIndex == 0 && _nameBox.Text.Trim().Length == 0)
                    e.CanMoveNextUI = false;
            };

            var back = new Button { Text = "Back", Dock = DockStyle.Left };
            var next = new Button { Text = "Next", Dock = DockStyle.Right };
            back.Click += (s, e) => { _wizard.PreviosUI(); ShowActive(); };
            next.Click += (s, e) =>
            {
                // This is captured before NextUI so that an unchanged first child after the call
                // can be read as a refused move.
                Control before = _wizard.Controls[0];
                _wizard.NextUI();
                // Both tests must hold for the message to appear. With a blank name on Step 1 the
                // first child stays the same panel, so the message is shown. Any other outcome
                // goes to ShowActive.
                if (before.Name == "Step 1" && _wizard.Controls[0] == before)
                    _status.Text = "Enter a name before going on.";
                else
                    ShowActive();
            };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.Add(back);
            buttons.Controls.Add(next);

            Controls.Add(_wizard);
            Controls.Add(buttons);
            Controls.Add(_status);

            // ShowActive indexes the wizard's first child, and that indexer throws when the wizard
            // holds no control, so ShowActive is called only after StartWizard.
            _wizard.StartWizard();
            ShowActive();
        }

        // The panel brought to front is the first child of the wizard.
        private void ShowActive()
        {
            _status.Text = "Showing " + _wizard.Controls[0].Name;
            Console.WriteLine(_status.Text);
        }

        /// <summary>
        /// Windows Forms expects its UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new WizardForm());
        }
    }
}
