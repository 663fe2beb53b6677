using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Non-modal host for <see cref="LoadingPlansView"/>; the caller sets the view model as the
    /// DataContext. Closing releases the view's view-model subscriptions.
    /// </summary>
    public partial class LoadingPlansWindow : Window
    {
        public LoadingPlansWindow()
        {
            InitializeComponent();
            Closed += (_, _) => PageHost.Teardown();
        }
    }
}
