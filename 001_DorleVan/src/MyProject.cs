namespace DorleVan.My
{
    /// <summary>
    /// The application object that the designer-made settings class (My.MySettings in
    /// LoginForm.Designer.cs) saves itself through when the application shuts down.
    /// </summary>
    internal static class MyProject
    {
        internal static MyApplication Application { get; } = new MyApplication();
    }

    internal sealed class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        public MyApplication()
        {
            SaveMySettingsOnExit = true;
        }
    }
}
