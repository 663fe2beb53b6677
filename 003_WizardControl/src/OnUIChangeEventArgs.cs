using System;
using System.Windows.Forms;

namespace WizardControl
{
    // Passed to OnNextUI/OnPrevUI before the wizard moves; a handler clears CanMoveNextUI to stop the move.
    public class OnUIChangeEventArgs : EventArgs
    {
        public OnUIChangeEventArgs(int activeUIIndex, Panel activeUI)
        {
            ActiveUIIndex = activeUIIndex;
            ActiveUI = activeUI;
        }

        public int ActiveUIIndex { get; }

        public Panel ActiveUI { get; }

        public bool CanMoveNextUI { get; set; }
    }
}
