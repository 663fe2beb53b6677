namespace WizardControl.My
{
    using System.ComponentModel;

    // The "My" classes of a VB class library, used by MyProject.Designer.cs.
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal partial class MyApplication : Microsoft.VisualBasic.ApplicationServices.ApplicationBase
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal partial class MyComputer : Microsoft.VisualBasic.Devices.Computer
    {
    }
}
