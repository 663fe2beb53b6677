/*
 * Code-behind for a quick-start settings control that links its DataContext to closing. Each time
 * the DataContext changes, the view drops its subscription to the previous QuickStartViewModel's
 * RequestClose event and subscribes to the new one, if there is one. A RequestClose from the
 * current view model runs the host-assigned CloseAction. Dependency properties give the
 * window-hosted flag, the sub-tab (default QuickDefinition) and a command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views.Settings;

public partial class QuickStartView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(QuickStartView),
            new PropertyMetadata(false));

    public static readonly DependencyProperty SubTabProperty =
        DependencyProperty.Register(nameof(SubTab), typeof(QuickStartSubTab), typeof(QuickStartView),
            new PropertyMetadata(QuickStartSubTab.QuickDefinition));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public QuickStartSubTab SubTab
    {
        get => (QuickStartSubTab)GetValue(SubTabProperty);
        set => SetValue(SubTabProperty, value);
    }

    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(ICommand),
            typeof(QuickStartView),
            new PropertyMetadata(null));

    public ICommand OpenLegacyCommand
    {
        get => (ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    /// <summary>
    /// Holds the view model whose RequestClose this view is subscribed to, so that the subscription
    /// can be removed later.
    /// </summary>
    private QuickStartViewModel? _wiredVm;

    public QuickStartView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireViewModel();
    }

    private void WireViewModel()
    {
        // Unsubscribing first means a replaced view model can no longer close this view. It also
        // means that switching back to the same instance does not attach the handler twice.
        if (_wiredVm != null)
        {
            _wiredVm.RequestClose -= OnRequestClose;
            _wiredVm = null;
        }

        // A null DataContext, or one of any other type, leaves the view with no subscription.
        if (DataContext is QuickStartViewModel vm)
        {
            vm.RequestClose += OnRequestClose;
            _wiredVm = vm;
        }
    }

    /// <summary>
    /// Every RequestClose runs CloseAction, whatever its flag says; if no action is set, nothing
    /// happens.
    /// </summary>
    private void OnRequestClose(bool ok) => CloseAction?.Invoke();

}
