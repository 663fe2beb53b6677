/*
 * Checks WizardPanel paging over an array of panels. Moves stop at both ends, and OnNextUI and
 * OnPrevUI handlers can cancel a move by clearing CanMoveNextUI. The tests also cover how null,
 * empty and disposed panels change the set, and how StartWizard restarts it. The visible panel is
 * read as the wizard's first child control.
 */
using System.Windows.Forms;
using WizardControl;
using Xunit;

namespace WizardControl.Tests
{
    public class WizardPanelTests
    {
        /// <summary>
        /// Every test starts here, with count named panels assigned and the wizard started so that
        /// the first panel is shown.
        /// </summary>
        private static (WizardPanel wizard, Panel[] panels) NewWizard(int count = 3)
        {
            var panels = new Panel[count];
            for (int i = 0; i < count; i++)
                panels[i] = new Panel { Name = "P" + i };
            var wizard = new WizardPanel { UIPanels = panels };
            wizard.StartWizard();
            return (wizard, panels);
        }

        // The panel shown is the one brought to front, the wizard's first child.
        private static Control Shown(WizardPanel wizard) => wizard.Controls[0];

        [Fact]
        public void NextAndPrevious_PageThroughPanels_AndStopAtBothEnds()
        {
            var (wizard, panels) = NewWizard();

            wizard.NextUI();
            Assert.Same(panels[1], Shown(wizard));
            wizard.NextUI();
            // The extra call at the last panel leaves panels[2] in place; paging does not wrap
            // around.
            wizard.NextUI();
            Assert.Same(panels[2], Shown(wizard));

            wizard.PreviosUI();
            Assert.Same(panels[1], Shown(wizard));
            wizard.PreviosUI();
            wizard.PreviosUI();
            Assert.Same(panels[0], Shown(wizard));
        }

        [Fact]
        public void Handlers_ReceiveTheActivePanel_AndStopTheMoveByClearingTheFlag()
        {
            var (wizard, panels) = NewWizard();
            OnUIChangeEventArgs seen = null;
            // The handler runs before the move and sees the panel that is still active; clearing
            // the flag cancels the move.
            wizard.OnNextUI += e => { seen = e; e.CanMoveNextUI = false; };

            wizard.NextUI();

            // Index 0 shows that the event is raised before the index changes.
            Assert.Equal(0, seen.ActiveUIIndex);
            Assert.Same(panels[0], seen.ActiveUI);
            Assert.Same(panels[0], Shown(wizard));

            var (wizard2, panels2) = NewWizard();
            wizard2.NextUI();
            // The same CanMoveNextUI flag also stops a backward move.
            wizard2.OnPrevUI += e => e.CanMoveNextUI = false;
            wizard2.PreviosUI();
            Assert.Same(panels2[1], Shown(wizard2));
        }

        [Fact]
        public void AssigningPanels_NullKeepsThem_EmptyArrayClearsThem()
        {
            var (wizard, panels) = NewWizard();

            // A null assignment is ignored: the same array instance stays and paging goes on from
            // panels[0].
            wizard.UIPanels = null;
            Assert.Same(panels, wizard.UIPanels);
            wizard.NextUI();
            Assert.Same(panels[1], Shown(wizard));

            // An empty array makes the property read null, after which NextUI and StartWizard
            // leave panels[1] on screen.
            wizard.UIPanels = new Panel[0];
            Assert.Null(wizard.UIPanels);
            wizard.NextUI();
            wizard.StartWizard();
            Assert.Same(panels[1], Shown(wizard));
        }

        [Fact]
        public void DisposedPanel_DropsOut_SoPagingNeverReachesIt()
        {
            var (wizard, panels) = NewWizard();

            panels[1].Dispose();

            // Disposing a panel removes it from the array, so the set shrinks from three to two.
            Assert.Equal(new[] { panels[0], panels[2] }, wizard.UIPanels);
            // From panels[0] the next move lands on panels[2], now at index 1.
            wizard.NextUI();
            Assert.Same(panels[2], Shown(wizard));
            wizard.NextUI();
            Assert.Same(panels[2], Shown(wizard));

            panels[0].Dispose();
            panels[2].Dispose();
            // Once the last panel is gone, the property reads null, as it does after an empty
            // assignment.
            Assert.Null(wizard.UIPanels);

            // A panel of a set the wizard no longer holds leaves the current set as it is.
            var (rewired, earlier) = NewWizard(2);
            var current = new[] { new Panel(), new Panel() };
            rewired.UIPanels = current;
            // This panel belongs to the replaced set, so disposing it leaves the current set
            // unchanged.
            earlier[0].Dispose();
            Assert.Equal(current, rewired.UIPanels);
        }

        [Fact]
        public void StartWizard_GoesBackToTheFirstPanel()
        {
            var (wizard, panels) = NewWizard();
            wizard.NextUI();
            wizard.NextUI();

            wizard.StartWizard();

            Assert.Same(panels[0], Shown(wizard));
            // The restart also resets the index, so one move after it reaches panels[1] again.
            wizard.NextUI();
            Assert.Same(panels[1], Shown(wizard));
        }
    }
}
