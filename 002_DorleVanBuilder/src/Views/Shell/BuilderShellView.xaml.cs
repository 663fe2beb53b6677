/*
 * Hosts the builder's page content inside a WPF window. Each change to the navigation controller's
 * CurrentPage runs ApplyNavigation, which gives the page host its ViewModel in one of three ways:
 * rebuilt on every entry for ordinary pages, built once and kept for staged-edit pages, or begun
 * once for sessions that have no ViewModel. Before a switch is applied, an unsaved-changes guard
 * may ask the user and restore the previous page. The Loads and Workspaces sub-tabs are kept in
 * step with the current page, and suppress flags stop their handlers from re-entering each other.
 * The Structure Plans hub receives 3D selection and refresh events, and events that arrive before
 * it is ready are parked. The shell also drives the account menu, the update notice and the
 * sign-in prompts, and releases what OnLoaded subscribed when the owner window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Services.ServerAuth;
using DorleVan.Builder.Services.Updates;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views.Shell
{
    /// <summary>
    /// Content area for the builder window. Owns the page navigation controller
    /// and swaps the ViewModel on the page hosts as pages are entered.
    /// </summary>
    public partial class BuilderShellView
    {
        /// <summary>
        /// Set once from the DataContext in OnLoaded and cleared when the owner window closes. Page
        /// ViewModels are created through it, so ApplyNavigation does nothing while it is null.
        /// </summary>
        private BuilderViewModel? _bvm;
        /// <summary>
        /// This is the window found at load time. Dialogs and sign-in prompts are shown over it,
        /// and its Closed event starts the teardown.
        /// </summary>
        private Window? _ownerWindow;
        private readonly AccountMenuViewModel _accountVm;
        /// <summary>
        /// A single timer delays closing the account popup. It runs only from the mouse handlers
        /// and stops itself on its first tick.
        /// </summary>
        private readonly DispatcherTimer _accountCloseTimer;

        public AccountMenuViewModel AccountMenu => _accountVm;
        /// <summary>
        /// Computed once from the server config when the shell is constructed and read by the
        /// account menu through a delegate. A later config change does not alter it, but opening
        /// the portal checks the config again.
        /// </summary>
        private readonly bool _canOpenPortal;
        public ShellNavigationController Nav { get; } = new ShellNavigationController();

        // Last applied page, for the unsaved-changes guard.
        private ShellPage _appliedPage;
        /// <summary>
        /// True only while Stay writes the previous page back, so the guard does not run a second
        /// time for that reverting change.
        /// </summary>
        private bool _suppressNavGuard;
        /// <summary>
        /// Raised around writes the shell makes itself to LoadsSubTab or CurrentPage. This keeps
        /// the change notification from bouncing back into the opposite sync method.
        /// </summary>
        private bool _suppressLoadsSync;
        /// <summary>
        /// Works the same way as the Loads flag, but for WorkspacesSubTab and the page writes made
        /// from it.
        /// </summary>
        private bool _suppressWorkspacesSync;

        // Structure Plans bridge - wired once on first entry into the hub
        private bool _spBridgeWired;

        // 3D selection/deselection and plan-refresh requests that arrive while the
        // Structure Plans hub is not ready are parked here and replayed on the
        // next ViewInitialized / IsVisibleChanged.
        private bool _spPendingRefresh;
        /// <summary>
        /// A parked selection and a parked clear exclude each other, because recording one resets
        /// the other. Only the latest 3D selection event is replayed.
        /// </summary>
        private bool _spPendingSelection;
        private bool _spPendingClear;
        /// <summary>
        /// Holds the last parked selection. These values are read only while _spPendingSelection is
        /// set.
        /// </summary>
        private string? _spPendingSelType;
        private string? _spPendingSelId;

        // Set on project reload; consumed once wall labels were normalized to Auto.
        private bool _wallLabelsNeedNormalization;

        // Prevents overlapping sign-in prompts.
        private bool _signInPromptOpen;

        public BuilderShellView()
        {
            // Portal availability is fixed at this point for the life of this shell instance.
            _canOpenPortal = ServerBaseUrlPolicy.IsAllowed(ServerConfigService.Load().BaseUrl);

            // The account menu calls back into the shell through these delegates for sign-in,
            // sign-out, opening the portal and retrying. One constructor argument is passed as
            // null.
            _accountVm = new AccountMenuViewModel(
                SignInInteractiveAsync,
                SignOutInteractiveAsync,
                OpenPortalInteractiveAsync,
                () => _canOpenPortal,
                null,
                TryAgainInteractiveAsync);

            // InitializeComponent must run before TestBuildBanner or any named host is touched,
            // because it creates the XAML-named elements.
            InitializeComponent();
            // The banner shows in test builds only.
            TestBuildBanner.Visibility = ServerOriginIdentity.CurrentBuildFlavor == BuildFlavor.Test ? Visibility.Visible : Visibility.Collapsed;

            _accountCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
            _accountCloseTimer.Tick += AccountCloseTimer_Tick;

            // The rest of the wiring waits for Loaded, when the inherited DataContext and the
            // containing window can be resolved.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF, for example when the element is re-added to
            // the tree. Once _bvm is set, the subscriptions are not attached a second time.
            if (_bvm is not null)
                return;

            // If the DataContext is not a BuilderViewModel yet, nothing is wired and _bvm stays
            // null, so a later Loaded gets another try.
            if (DataContext is not BuilderViewModel vm)
                return;

            _bvm = vm;
            _bvm.ProjectReloaded += OnProjectReloaded;
            Nav.PropertyChanged += OnNavPropertyChanged;
            _bvm.XGrids.CollectionChanged += OnCommittedGridsChanged;
            _bvm.YGrids.CollectionChanged += OnCommittedGridsChanged;
            _bvm.Levels.CollectionChanged += OnCommittedLevelsChanged;
            _bvm.PropertyChanged += OnBvmMiniPreviewChanged;
            MiniPreviewViewport.IsVisibleChanged += OnMiniPreviewVisibleChanged;
            _bvm.Show3DViewRequested += OnShow3DViewRequested;

            // This can be null if the view is not inside a window. In that case the close teardown
            // is never hooked, and the prompts that need an owner return early.
            _ownerWindow = Window.GetWindow(this);

            if (_ownerWindow is not null)
                _ownerWindow.Closed += OnOwnerWindowClosed;

            // The first page is applied directly rather than through OnNavPropertyChanged, so the
            // guard does not run. _appliedPage then gives the first real navigation something to
            // compare against.
            ApplyNavigation();
            _appliedPage = Nav.CurrentPage;

            UpdateNoticeState.Current.StartOnce(Dispatcher);
            UpdateNoticeState.Current.Changed += ApplyUpdateNotice;
            // Called once right after subscribing, so the bar reflects any state that already
            // existed before this view loaded.
            ApplyUpdateNotice();

            // Prompt for sign-in whenever the auth state changes or a protected
            // action completes.
            AuthSessionContext.Instance.AuthStateChanged += OnAuthStateChangedForSignInPrompt;
            ProtectedActionRunner.ActionCompleted += OnProtectedActionCompleted;

            // Startup sign-in prompt and suspended-account notice.
            AccountSessionVerifier.Current.StartOnce(
                Dispatcher,
                () => PromptSignInAtStartup(),
                () => ShowAccountSuspended());
        }

        private void UpdateNoticeDownloads_Click(object sender, RoutedEventArgs e)
            => UpdateNoticeService.OpenDownloads();

        private void UpdateNoticeDismiss_Click(object sender, RoutedEventArgs e)
            => UpdateNoticeState.Current.Dismiss();

        // The notice shows only after a server reply refused this client's version, until dismissed.
        private void ApplyUpdateNotice()
        {
            // The text comes from a fixed message key on every call. Only the visibility depends
            // on the shared notice state.
            UpdateNoticeText.Text = LicensingErrorMessages.For(MessageKey.ClientVersionUnsupported);
            UpdateNoticeBar.Visibility = UpdateNoticeState.Current.IsShown ? Visibility.Visible : Visibility.Collapsed;
        }

        // Keep the sidebar mini preview framed after the model changes or the
        // viewport becomes visible.
        private void OnBvmMiniPreviewChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change to MiniPreviewModel reframes the preview. Other BuilderViewModel
            // property changes are ignored here.
            if (e.PropertyName == nameof(BuilderViewModel.MiniPreviewModel))
                ReframeMiniPreview();
        }

        private void OnMiniPreviewVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true)
                ReframeMiniPreview();
        }

        private void ReframeMiniPreview()
        {
            // Queued at Loaded priority so that it runs after layout has processed the viewport. A
            // zero width or height means no space has been assigned yet, so the zoom is skipped.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (!MiniPreviewViewport.IsVisible)
                    return;

                if (MiniPreviewViewport.ActualWidth <= 0 || MiniPreviewViewport.ActualHeight <= 0)
                    return;

                // Any exception thrown by ZoomExtents is swallowed, so a failed reframe never
                // escapes the dispatcher callback.
                try
                {
                    MiniPreviewViewport.ZoomExtents(0);
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Reverses the subscriptions made in OnLoaded and WireStructurePlansBridgeOnce and
        /// disposes the account menu and the page ViewModels. DataContexts are cleared so the
        /// singletons and static events no longer hold this view.
        /// </summary>
        private void OnOwnerWindowClosed(object? sender, EventArgs e)
        {
            if (_ownerWindow is not null)
            {
                _ownerWindow.Closed -= OnOwnerWindowClosed;
                _ownerWindow = null;
            }

            _accountCloseTimer.Stop();
            _accountCloseTimer.Tick -= AccountCloseTimer_Tick;
            _accountVm.Dispose();

            AuthSessionContext.Instance.AuthStateChanged -= OnAuthStateChangedForSignInPrompt;
            ProtectedActionRunner.ActionCompleted -= OnProtectedActionCompleted;
            UpdateNoticeState.Current.Changed -= ApplyUpdateNotice;

            if (_bvm is not null)
            {
                _bvm.ProjectReloaded -= OnProjectReloaded;
                Nav.PropertyChanged -= OnNavPropertyChanged;
                _bvm.XGrids.CollectionChanged -= OnCommittedGridsChanged;
                _bvm.YGrids.CollectionChanged -= OnCommittedGridsChanged;
                _bvm.Levels.CollectionChanged -= OnCommittedLevelsChanged;
                _bvm.PropertyChanged -= OnBvmMiniPreviewChanged;
                MiniPreviewViewport.IsVisibleChanged -= OnMiniPreviewVisibleChanged;
                _bvm.Show3DViewRequested -= OnShow3DViewRequested;

                // The bridge handlers exist on _bvm only if the Structure Plans hub was entered.
                // They are removed here, before the view model reference is dropped.
                if (_spBridgeWired)
                {
                    _bvm.ElementSelected3D -= OnSpElementSelected3D;
                    _bvm.ElementDeselected3D -= OnSpElementDeselected3D;
                    _bvm.PlanRefreshRequested -= OnSpPlanRefreshRequested;
                }

                _bvm = null;
            }

            // The host-side bridge events are removed in a separate block, and resetting the flag
            // lets a later load wire the bridge again.
            if (_spBridgeWired)
            {
                StructurePlansHost.ViewInitialized -= OnStructurePlansViewInitialized;
                StructurePlansHost.IsVisibleChanged -= OnStructurePlansHostVisibleChanged;
                _spBridgeWired = false;
            }

            // Both plans hosts are torn down whether or not their pages were ever entered.
            StructurePlansHost.Teardown();
            LoadingPlansHost.Teardown();

            // Release embedded VMs so they don't survive the window.
            ThreeDHost.DataContext = null;

            // For each host that is rebuilt on every entry, a pending edit is cancelled before the
            // ViewModel is disposed, in the same order Swap uses.
            foreach (var (host, cancelPendingEdit) in PageHosts())
            {
                cancelPendingEdit?.Invoke();
                (host.DataContext as IDisposable)?.Dispose();
                host.DataContext = null;
            }

            // The staged hosts and the no-ViewModel sessions are cleared last.
            ResetStagedSessions();
        }

        /// <summary>
        /// Page hosts whose ViewModel is swapped on each entry. The 3D host is
        /// not listed here; it is cleared separately when the window closes.
        /// </summary>
        private IEnumerable<(FrameworkElement Host, Action? CancelPendingEdit)> PageHosts()
        {
            // A null second element means that host has no pending-edit cancellation to run before
            // disposal.
            yield return (UsageHost, UsageHost.CancelPendingEdit);
            yield return (ElementMaterialsHost, null);
            yield return (LoadPatternsHost, LoadPatternsHost.CancelPendingEdit);
            yield return (LoadCombinationsHost, LoadCombinationsHost.CancelPendingEdit);
            yield return (LineLoadsHost, LineLoadsHost.CancelPendingEdit);
            yield return (CoverSettingsHost, CoverSettingsHost.CancelPendingEdit);
            yield return (SeismicWindHost, null);
            yield return (ProjectParametersHost, null);
            yield return (RebarSizesHost, RebarSizesHost.CancelPendingEdit);
            yield return (PropertyModifiersHost, PropertyModifiersHost.CancelPendingEdit);
            yield return (SectionNamingHost, null);
            yield return (ModelingTechniquesHost, null);
            yield return (TemperatureLoadHost, TemperatureLoadHost.CancelPendingEdit);
            yield return (MaterialLibraryHost, MaterialLibraryHost.CancelPendingEdit);
            yield return (RevitMappingHost, null);
            yield return (DrawingOutputSetupHost, null);
        }

        /// <summary>
        /// The order matters. A pending edit is cancelled while the old ViewModel is still
        /// attached, then that ViewModel is disposed if it is disposable, and only then is a fresh
        /// one assigned. The previous instance's state is lost on every entry.
        /// </summary>
        private static void Swap(FrameworkElement host, Action? cancelPendingEdit, Func<object> create)
        {
            cancelPendingEdit?.Invoke();
            (host.DataContext as IDisposable)?.Dispose();
            host.DataContext = create();
        }

        /// <summary>
        /// Staged-session hosts (Base Restraint, Quick Start, Levels, Grids):
        /// built on first entry and kept through navigation so staged edits
        /// survive page switches. Torn down by <see cref="ResetStagedSessions"/>.
        /// </summary>
        private IEnumerable<(
            FrameworkElement Host,
            Func<object> Factory,
            Action? CancelPendingEdit)> KeepAliveHosts()
        {
            // Each factory dereferences _bvm with the null-forgiving operator, so it relies on
            // OnLoaded having already set the view model.
            yield return (
                BaseRestraintHost,
                () =>
                {
                    var vm = _bvm!.CreateBaseRestraintViewModel();
                    // Base Restraint takes its close action on the ViewModel, while the other
                    // three staged hosts take it on the host control.
                    vm.CloseAction = EndBaseRestraintSession;
                    return vm;
                },
                null);
            yield return (
                QuickStartHost,
                () =>
                {
                    var vm = _bvm!.CreateQuickStartViewModel();
                    QuickStartHost.CloseAction = EndQuickStartSession;
                    return vm;
                },
                null);
            yield return (
                LevelsHost,
                () =>
                {
                    var vm = _bvm!.CreateLevelManagerViewModel();
                    vm.Committed += OnStagedGridsOrLevelsCommitted;
                    LevelsHost.CloseAction = EndLevelsSession;
                    return vm;
                },
                null);
            yield return (
                GridsHost,
                () =>
                {
                    var vm = _bvm!.CreateGridManagerViewModel();
                    vm.Committed += OnStagedGridsOrLevelsCommitted;
                    GridsHost.CloseAction = EndGridsSession;
                    return vm;
                },
                null);
        }

        /// <summary>
        /// Session builders and close actions for the staged hosts. Closing a
        /// session clears the host's DataContext and navigates back to the page
        /// the session was entered from.
        /// </summary>
        private object BuildBaseRestraintVm()
        {
            // Used as the factory for EnsureStagedBuilt, so it runs only when BaseRestraintHost
            // has no DataContext.
            var vm = _bvm!.CreateBaseRestraintViewModel();
            vm.CloseAction = EndBaseRestraintSession;
            return vm;
        }

        private void EndBaseRestraintSession()
        {
            EndStagedSession(BaseRestraintHost);
            // Because the host's DataContext is cleared first, the guard finds nothing staged on
            // this page, and the switch to Load Patterns goes straight through.
            Nav.CurrentPage = ShellPage.LoadPatterns;
        }

        private object BuildQuickStartVm()
        {
            var vm = _bvm!.CreateQuickStartViewModel();
            QuickStartHost.CloseAction = EndQuickStartSession;
            return vm;
        }

        private void EndQuickStartSession()
        {
            EndStagedSession(QuickStartHost);
            // QuickStartHost is emptied before CurrentPage changes, so the guard's
            // QuickStartViewModel match fails and the navigation is not questioned. The sub-tab is
            // reset so the next session opens on Quick Definition.
            Nav.QuickStartSubTab = QuickStartSubTab.QuickDefinition;
            Nav.CurrentPage = ShellPage.ProjectParameters;
        }

        private object BuildLevelsVm()
        {
            var vm = _bvm!.CreateLevelManagerViewModel();
            vm.Committed += OnStagedGridsOrLevelsCommitted;
            LevelsHost.CloseAction = EndLevelsSession;
            return vm;
        }

        private object BuildGridsVm()
        {
            var vm = _bvm!.CreateGridManagerViewModel();
            vm.Committed += OnStagedGridsOrLevelsCommitted;
            GridsHost.CloseAction = EndGridsSession;
            return vm;
        }

        private void OnStagedGridsOrLevelsCommitted()
        {
            // Forward grid/level commits to any Quick Start session still open.
            (QuickStartHost.DataContext as QuickStartViewModel)?.OnExternalCommit();
        }

        private void EndLevelsSession()
        {
            EndStagedSession(LevelsHost);
            // Clearing the host first makes the guard's LevelManagerViewModel match fail, so
            // returning to Project Parameters is never blocked by a dialog.
            Nav.CurrentPage = ShellPage.ProjectParameters;
        }

        private void EndGridsSession()
        {
            EndStagedSession(GridsHost);
            Nav.CurrentPage = ShellPage.ProjectParameters;
        }
        /// <summary>
        /// DataContext-less single-session hosts (Diaphragm/P-Delta/Mass
        /// Source/Wall Labels): BeginSession runs once per session (not per
        /// navigation) so staged edits survive page switches.
        /// </summary>
        private void EnsureNoVmSessionStarted(FrameworkElement host, Action begin)
        {
            // HashSet.Add returns false when the host is already present, so begin runs only on
            // the first entry. Once EndNoVmSession or ResetStagedSessions removes the host, the
            // next entry starts a fresh session.
            if (_activeNoVmSessions.Add(host))
                begin();
        }

        private void EndNoVmSession(FrameworkElement host) => _activeNoVmSessions.Remove(host);

        /// <summary>
        /// Each no-ViewModel session ends by removing its host from the set and returning to Load
        /// Patterns. Nothing is disposed, because these hosts carry no DataContext.
        /// </summary>
        private void EndDiaphragmSession()
        {
            EndNoVmSession(DiaphragmHost);
            Nav.CurrentPage = ShellPage.LoadPatterns;
        }

        private void EndPDeltaSession()
        {
            EndNoVmSession(PDeltaHost);
            Nav.CurrentPage = ShellPage.LoadPatterns;
        }

        private void EndMassSourceSession()
        {
            EndNoVmSession(MassSourceHost);
            Nav.CurrentPage = ShellPage.LoadPatterns;
        }

        private void EndWallLabelSession()
        {
            EndNoVmSession(WallLabelHost);
            Nav.CurrentPage = ShellPage.LoadPatterns;
        }

        private static void EnsureStagedBuilt(FrameworkElement host, Func<object> factory)
        {
            // The host is built only when it is empty, so an existing instance keeps its staged
            // edits. For example, going from Grids to Levels and back finds the same
            // GridManagerViewModel unless it was invalidated in between.
            if (host.DataContext is null)
                host.DataContext = factory();
        }

        private static void EndStagedSession(FrameworkElement host, Action? cancelPendingEdit = null)
        {
            // This is the shared teardown: an optional cancel, a dispose if the ViewModel is
            // disposable, then clearing the host. A cleared host is rebuilt by EnsureStagedBuilt
            // on its next entry.
            cancelPendingEdit?.Invoke();
            (host.DataContext as IDisposable)?.Dispose();
            host.DataContext = null;
        }

        /// <summary>
        /// Holds the hosts whose BeginSession has run for the current session. Membership is the
        /// only state kept, and the set is emptied on project reload or window close.
        /// </summary>
        private readonly HashSet<FrameworkElement> _activeNoVmSessions = new();

        /// <summary>
        /// Committed grids/levels changed. The session VMs snapshot the committed
        /// source when built, so a cached instance on a page that is not active
        /// is dropped and rebuilt on its next entry.
        /// </summary>
        private void OnCommittedGridsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            => InvalidateStagedSessionUnlessActive(GridsHost, ShellPage.Grids);

        private void OnCommittedLevelsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            => InvalidateStagedSessionUnlessActive(LevelsHost, ShellPage.Levels);

        /// <summary>
        /// A session on the page that is currently shown is kept, so the user's open edits are not
        /// replaced underneath them. Otherwise the cached snapshot is dropped. For example, adding
        /// a level while on Quick Start drops a cached Levels session but leaves the Grids session
        /// alone.
        /// </summary>
        private void InvalidateStagedSessionUnlessActive(FrameworkElement host, ShellPage owningPage)
        {
            if (Nav.CurrentPage == owningPage)
                return;
            if (host.DataContext is null)
                return;

            EndStagedSession(host);
        }

        /// <summary>Tears down all staged and single-session hosts.</summary>
        private void ResetStagedSessions()
        {
            // The factory element is ignored here. All four entries carry a null cancellation, so
            // each staged host is simply disposed and cleared.
            foreach (var (host, _, cancelPendingEdit) in KeepAliveHosts())
                EndStagedSession(host, cancelPendingEdit);

            // No-ViewModel sessions keep no object to dispose. Emptying the set makes the next
            // entry call BeginSession again.
            _activeNoVmSessions.Clear();
        }

        private void OnNavPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The order is guard, apply, record _appliedPage, then tab sync. When the guard
            // restores the old page, that nested change runs this same handler with the guard off,
            // re-applying the old page and syncing tabs. The outer call then returns without
            // applying the target.
            if (e.PropertyName == nameof(ShellNavigationController.CurrentPage))
            {
                // Unsaved-changes guard: ask about staged edits on the page being
                // left; restoring the old page aborts the navigation.
                if (!_suppressNavGuard && GuardLeavingStagedPage(_appliedPage, Nav.CurrentPage))
                    return;

                ApplyNavigation();
                // Recorded after ApplyNavigation, so the next guard compares against the page
                // actually shown.
                _appliedPage = Nav.CurrentPage;

                // Keep the Loads and Workspaces tabs in sync when navigation came
                // from elsewhere.
                if (!_suppressLoadsSync)
                    SyncLoadsSubTabToCurrentPage();
                if (!_suppressWorkspacesSync)
                    SyncWorkspacesSubTabToCurrentPage();
            }
            else if (e.PropertyName == nameof(ShellNavigationController.LoadsSubTab))
            {
                // A LoadsSubTab change made from the UI navigates to its page. A change written by
                // SyncLoadsSubTabToCurrentPage is skipped because of the flag.
                if (!_suppressLoadsSync)
                    OnLoadsSubTabChanged();
            }
            else if (e.PropertyName == nameof(ShellNavigationController.WorkspacesSubTab))
            {
                if (!_suppressWorkspacesSync)
                    OnWorkspacesSubTabChanged();
            }
            else if (e.PropertyName == nameof(ShellNavigationController.IsNavCollapsed))
            {
                // The collapse state only affects the width of the navigation column.
                ApplyNavCollapsed();
            }
        }

        /// <summary>
        /// Loads main-tab to page mapping. Seismic and Wind share the
        /// <see cref="ShellPage.SeismicWind"/> page.
        /// </summary>
        private static ShellPage LoadsSubTabToPage(LoadsSubTab tab) => tab switch
        {
            LoadsSubTab.LoadPatterns => ShellPage.LoadPatterns,
            LoadsSubTab.LoadCombinations => ShellPage.LoadCombinations,
            LoadsSubTab.LineLoads => ShellPage.LineLoads,
            LoadsSubTab.UsageManager => ShellPage.UsageManager,
            LoadsSubTab.TemperatureLoad => ShellPage.TemperatureLoad,
            _ => ShellPage.SeismicWind
        };

        private void OnLoadsSubTabChanged()
        {
            // One Seismic + Wind view, two tabs - select the matching sub-tab.
            if (Nav.LoadsSubTab == LoadsSubTab.Seismic)
                SeismicWindHost.SubTab = SeismicWindSubTab.Seismic;
            else if (Nav.LoadsSubTab == LoadsSubTab.Wind)
                SeismicWindHost.SubTab = SeismicWindSubTab.Wind;

            // Example: switching from Seismic to Wind while SeismicWind is shown changes only the
            // host's sub-tab. Both tabs map to the same page, so the check below returns early
            // without navigating.
            var page = LoadsSubTabToPage(Nav.LoadsSubTab);
            if (Nav.CurrentPage == page)
                return;

            // Setting CurrentPage re-enters OnNavPropertyChanged. With the flag raised, that pass
            // skips SyncLoadsSubTabToCurrentPage, so the tab just chosen is not rewritten. The
            // finally block lowers the flag even if navigation throws.
            _suppressLoadsSync = true;
            try
            {
                Nav.CurrentPage = page;
            }
            finally
            {
                _suppressLoadsSync = false;
            }
        }

        /// <summary>Highlight the Loads main tab that owns the shown page
        /// (Seismic and Wind share one page but keep their own tab choice).</summary>
        private void SyncLoadsSubTabToCurrentPage()
        {
            // For SeismicWind, the tab keeps Seismic or Wind if either is already chosen and
            // otherwise defaults to Seismic. Pages outside Loads give null, which leaves the tab
            // selection as it is.
            LoadsSubTab? tab = Nav.CurrentPage switch
            {
                ShellPage.LoadPatterns => LoadsSubTab.LoadPatterns,
                ShellPage.LoadCombinations => LoadsSubTab.LoadCombinations,
                ShellPage.LineLoads => LoadsSubTab.LineLoads,
                ShellPage.UsageManager => LoadsSubTab.UsageManager,
                ShellPage.TemperatureLoad => LoadsSubTab.TemperatureLoad,
                ShellPage.SeismicWind => Nav.LoadsSubTab is LoadsSubTab.Seismic or LoadsSubTab.Wind
                    ? Nav.LoadsSubTab : LoadsSubTab.Seismic,
                _ => null
            };

            if (tab is null)
                return;

            // The flag keeps OnLoadsSubTabChanged from navigating again in response to this write.
            _suppressLoadsSync = true;
            try
            {
                Nav.LoadsSubTab = tab.Value;
            }
            finally
            {
                _suppressLoadsSync = false;
            }

            // OnLoadsSubTabChanged was suppressed just above, so the Seismic/Wind host's sub-tab
            // is set directly here.
            if (Nav.CurrentPage == ShellPage.SeismicWind)
                SeismicWindHost.SubTab = Nav.LoadsSubTab == LoadsSubTab.Wind ? SeismicWindSubTab.Wind : SeismicWindSubTab.Seismic;
        }

        private void LoadsMainTab_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the tab that is already selected raises no property change,
            // so re-apply the selection explicitly.
            OnLoadsSubTabChanged();
        }

        /// <summary>Workspaces tab to page mapping.</summary>
        private static ShellPage WorkspacesSubTabToPage(WorkspacesSubTab tab) => tab switch
        {
            WorkspacesSubTab.LoadingPlans => ShellPage.LoadingPlans,
            WorkspacesSubTab.ThreeD => ShellPage.ThreeDView,
            _ => ShellPage.StructurePlans
        };

        private void OnWorkspacesSubTabChanged()
        {
            // This follows the same pattern as Loads. Any sub-tab value other than LoadingPlans or
            // ThreeD maps to Structure Plans.
            var page = WorkspacesSubTabToPage(Nav.WorkspacesSubTab);
            if (Nav.CurrentPage == page)
                return;

            _suppressWorkspacesSync = true;
            try
            {
                Nav.CurrentPage = page;
            }
            finally
            {
                _suppressWorkspacesSync = false;
            }
        }

        /// <summary>Highlight the Workspaces tab that owns the shown page;
        /// other pages leave the tab selection untouched.</summary>
        private void SyncWorkspacesSubTabToCurrentPage()
        {
            WorkspacesSubTab? tab = Nav.CurrentPage switch
            {
                ShellPage.StructurePlans => WorkspacesSubTab.StructurePlans,
                ShellPage.LoadingPlans => WorkspacesSubTab.LoadingPlans,
                ShellPage.ThreeDView => WorkspacesSubTab.ThreeD,
                _ => null
            };

            if (tab is null)
                return;

            // The flag stops OnWorkspacesSubTabChanged from navigating in response to this
            // highlight write.
            _suppressWorkspacesSync = true;
            try
            {
                Nav.WorkspacesSubTab = tab.Value;
            }
            finally
            {
                _suppressWorkspacesSync = false;
            }
        }

        /// <summary>Route the Workspaces rail to the page of the selected tab.</summary>
        private void WorkspacesRail_Click(object sender, RoutedEventArgs e)
            => Nav.CurrentPage = WorkspacesSubTabToPage(Nav.WorkspacesSubTab);

        /// <summary>
        /// Unsaved-changes guard for staged pages. Quick Start may Apply & Leave
        /// or Discard & Leave; Levels and Grids offer Stay or Discard.
        /// Returns true when navigation was aborted (user chose Stay, or the
        /// Quick Start commit failed).
        /// </summary>
        private bool GuardLeavingStagedPage(ShellPage from, ShellPage to)
        {
            // Staying on the same page has nothing to guard. This is also the case when Stay
            // writes the old page back.
            if (from == to)
                return false;

            // Writing CurrentPage back raises another change, which is handled while the guard is
            // suppressed. Returning true tells the caller to skip applying the target.
            bool Stay()
            {
                _suppressNavGuard = true;
                Nav.CurrentPage = from;
                _suppressNavGuard = false;
                return true;
            }

            // The dialog is reached only when leaving Quick Start with a built ViewModel that
            // reports unapplied edits. Every other case falls through to the Levels/Grids check.
            if (from == ShellPage.QuickStart
                && QuickStartHost.DataContext is QuickStartViewModel qsVm
                && qsVm.HasUnappliedEdits)
            {
                // The second dialog argument is the negation of IsConflicted, whereas the Levels
                // and Grids path below always passes false.
                var choice = UnsavedChangesDialog.Ask(_ownerWindow, !qsVm.IsConflicted);
                if (choice == UnsavedChangesResult.DiscardAndLeave)
                {
                    EndStagedSession(QuickStartHost);
                    Nav.QuickStartSubTab = QuickStartSubTab.QuickDefinition;
                }
                else if (choice == UnsavedChangesResult.ApplyAndLeave
                         && qsVm.TryCommit())
                {
                    EndStagedSession(QuickStartHost);
                    Nav.QuickStartSubTab = QuickStartSubTab.QuickDefinition;
                    // The target grids/levels session must not reopen with stale
                    // staged data after the commit.
                    if (to == ShellPage.Grids)
                        EndStagedSession(GridsHost);
                    if (to == ShellPage.Levels)
                        EndStagedSession(LevelsHost);
                }
                else
                {
                    // Reached for Stay or any other choice, and also for Apply when TryCommit
                    // returns false. The edits remain in the session and the old page is restored.
                    return Stay();
                }

                // After a discard or a successful apply, returning false lets the navigation
                // continue to the target page.
                return false;
            }

            // Only a Levels or Grids ViewModel with HasStagedChanges triggers a dialog. Without
            // staged changes, navigation proceeds and the cached session is kept.
            var stagedHost = from switch
            {
                ShellPage.Levels when LevelsHost.DataContext is LevelManagerViewModel { HasStagedChanges: true }
                    => (FrameworkElement?)LevelsHost,
                ShellPage.Grids when GridsHost.DataContext is GridManagerViewModel { HasStagedChanges: true }
                    => GridsHost,
                _ => null
            };

            if (stagedHost is null)
                return false;

            // Any result other than Stay discards the staged session before leaving.
            if (UnsavedChangesDialog.Ask(_ownerWindow, false) == UnsavedChangesResult.Stay)
                return Stay();

            EndStagedSession(stagedHost);
            return false;
        }

        private void ApplyNavCollapsed()
        {
            // Rail or full sidebar width.
            NavColumn.Width = Nav.IsNavCollapsed
                ? (GridLength)FindResource("Dim.SidebarRailWidth")
                : (GridLength)FindResource("Dim.SidebarWidth");
        }

        private void CollapsedNavRail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the rail only expands a collapsed sidebar, never collapses it. The event is
            // marked handled so it does not reach parent elements.
            if (Nav.IsNavCollapsed)
                Nav.ToggleNavCommand.Execute(null);
            e.Handled = true;
        }

        private void ApplyNavigation()
        {
            // Called from OnLoaded, from page changes and from project reload. It does nothing
            // until the builder view model is known.
            if (_bvm is null)
                return;

            switch (Nav.CurrentPage)
            {
                // Pages from here to DrawingOutputSetup are rebuilt on each entry. Unsaved state on them
                // does not survive navigation.
                case ShellPage.UsageManager:
                    Swap(UsageHost, UsageHost.CancelPendingEdit, _bvm.CreateUsageManagerViewModel);
                    break;
                case ShellPage.ElementMaterialSettings:
                    Swap(ElementMaterialsHost, null, _bvm.CreateElementMaterialSettingsViewModel);
                    break;
                case ShellPage.LoadPatterns:
                    Swap(LoadPatternsHost, LoadPatternsHost.CancelPendingEdit, _bvm.CreateLoadPatternsViewModel);
                    break;
                case ShellPage.LoadCombinations:
                    Swap(LoadCombinationsHost, LoadCombinationsHost.CancelPendingEdit, _bvm.CreateLoadCombinationsViewModel);
                    break;
                case ShellPage.LineLoads:
                    Swap(LineLoadsHost, LineLoadsHost.CancelPendingEdit, _bvm.CreateLineLoadsViewModel);
                    break;
                case ShellPage.CoverSettings:
                    Swap(CoverSettingsHost, CoverSettingsHost.CancelPendingEdit, _bvm.CreateCoverSettingsViewModel);
                    break;
                case ShellPage.SeismicWind:
                    Swap(SeismicWindHost, null, _bvm.CreateSeismicWindViewModel);
                    break;
                case ShellPage.ProjectParameters:
                    Swap(ProjectParametersHost, null, _bvm.CreateProjectParametersViewModel);
                    break;
                case ShellPage.WallReinforcement:
                    Swap(WallReinforcementHost, null, _bvm.CreateWallReinforcementViewModel);
                    break;
                case ShellPage.RebarSizes:
                    Swap(RebarSizesHost, RebarSizesHost.CancelPendingEdit, _bvm.CreateRebarSizesViewModel);
                    break;
                case ShellPage.PropertyModifiers:
                    Swap(PropertyModifiersHost, PropertyModifiersHost.CancelPendingEdit, _bvm.CreatePropertyModifiersViewModel);
                    break;
                case ShellPage.SectionNaming:
                    Swap(SectionNamingHost, null, _bvm.CreateEtabsNamingSettingsViewModel);
                    break;
                case ShellPage.ModelingTechniques:
                    Swap(ModelingTechniquesHost, null, _bvm.CreateModelingTechniquesViewModel);
                    break;
                case ShellPage.TemperatureLoad:
                    Swap(TemperatureLoadHost, TemperatureLoadHost.CancelPendingEdit, _bvm.CreateTemperatureLoadViewModel);
                    break;
                case ShellPage.MaterialLibrary:
                    Swap(MaterialLibraryHost, MaterialLibraryHost.CancelPendingEdit, _bvm.CreateMaterialLibraryViewModel);
                    break;
                case ShellPage.RevitMapping:
                    Swap(RevitMappingHost, null, _bvm.CreateRevitMappingViewModel);
                    break;
                case ShellPage.DrawingOutputSetup:
                    Swap(DrawingOutputSetupHost, null, _bvm.CreateDrawingOutputSetupViewModel);
                    break;
                // ---- staged-edit sessions (build on first entry, kept across navigation) ----
                case ShellPage.BaseRestraint:
                    EnsureStagedBuilt(BaseRestraintHost, BuildBaseRestraintVm);
                    // CloseAction is reassigned on every entry, including for a host reused from
                    // the cache.
                    BaseRestraintHost.CloseAction = EndBaseRestraintSession;
                    break;
                case ShellPage.QuickStart:
                    EnsureStagedBuilt(QuickStartHost, BuildQuickStartVm);
                    QuickStartHost.CloseAction = EndQuickStartSession;
                    break;
                case ShellPage.Levels:
                    EnsureStagedBuilt(LevelsHost, BuildLevelsVm);
                    LevelsHost.CloseAction = EndLevelsSession;
                    break;
                case ShellPage.Grids:
                    EnsureStagedBuilt(GridsHost, BuildGridsVm);
                    GridsHost.CloseAction = EndGridsSession;
                    break;
                // ---- explicit-session sub-pages (no VM; begin once) ----
                case ShellPage.Diaphragm:
                    // The level and load-pattern name lists are copied with ToList when the
                    // session begins. Later changes to them are not seen until a new session
                    // starts.
                    EnsureNoVmSessionStarted(DiaphragmHost, () => DiaphragmHost.BeginSession(
                        _bvm!.DiaphragmSettings, _bvm.Levels.Select(l => l.Name).ToList()));
                    DiaphragmHost.CloseAction = EndDiaphragmSession;
                    break;
                case ShellPage.PDelta:
                    EnsureNoVmSessionStarted(PDeltaHost, () => PDeltaHost.BeginSession(
                        _bvm!.PDeltaSettings, _bvm.LoadPatterns.Select(lp => lp.Name).ToList()));
                    PDeltaHost.CloseAction = EndPDeltaSession;
                    break;
                case ShellPage.MassSource:
                    EnsureNoVmSessionStarted(MassSourceHost, () => MassSourceHost.BeginSession(
                        _bvm!.MassSourceSettings, _bvm.LoadPatterns.Select(lp => lp.Name).ToList()));
                    MassSourceHost.CloseAction = EndMassSourceSession;
                    break;
                case ShellPage.WallLabel:
                    EnsureNoVmSessionStarted(WallLabelHost, () => WallLabelHost.BeginSession(_bvm!.WallLabelNaming));
                    WallLabelHost.CloseAction = EndWallLabelSession;
                    break;
                case ShellPage.StructurePlans:
                    // The Structure Plans hub is built once, the bridge is wired on the first
                    // entry, and wall-label normalization runs here if a reload left it pending.
                    EnsureStagedBuilt(StructurePlansHost, _bvm!.CreateStructurePlansViewModel);
                    WireStructurePlansBridgeOnce();
                    TryNormalizeWallLabels();
                    break;
                case ShellPage.LoadingPlans:
                    EnsureStagedBuilt(LoadingPlansHost, _bvm!.CreateLoadingPlansViewModel);
                    break;
                case ShellPage.ThreeDView:
                    // The 3D host uses the builder view model itself rather than a page ViewModel.
                    // The reference check avoids reassigning the same DataContext.
                    if (!ReferenceEquals(ThreeDHost.DataContext, _bvm))
                        ThreeDHost.DataContext = _bvm;
                    break;
                // These two pages need no ViewModel work here. Any page not listed in the switch
                // is left untouched.
                case ShellPage.ReinforcementRatio:
                case ShellPage.ColumnGrouping:
                    break;
            }
        }

        /// <summary>
        /// Wire the Structure Plans hub to the builder's 3D selection and
        /// plan-refresh events once. Events arriving while the hub is not ready
        /// are parked and replayed when it becomes ready.
        /// </summary>
        private void WireStructurePlansBridgeOnce()
        {
            // _spBridgeWired is set before subscribing, so the bridge is wired at most once until
            // teardown resets it. The teardown reads this flag to know what to remove.
            if (_spBridgeWired || _bvm is null)
                return;

            _spBridgeWired = true;
            var vm = _bvm;
            // The action captures the local copy of the view model, so it is unaffected by _bvm
            // later being set to null.
            StructurePlansHost.Open3DAction = () => vm.Show3DViewCommand.Execute(null);
            _bvm.ElementSelected3D += OnSpElementSelected3D;
            _bvm.ElementDeselected3D += OnSpElementDeselected3D;
            _bvm.PlanRefreshRequested += OnSpPlanRefreshRequested;
            StructurePlansHost.ViewInitialized += OnStructurePlansViewInitialized;
            StructurePlansHost.IsVisibleChanged += OnStructurePlansHostVisibleChanged;
        }

        /// <summary>True when the hub is visible and its view has been initialized.</summary>
        private bool StructurePlansReady() => StructurePlansHost.IsVisible && StructurePlansHost.IsViewInitialized;

        private void OnShow3DViewRequested(BuilderViewModel bvm)
        {
            // This navigation goes through OnNavPropertyChanged and its guard like any other page
            // change.
            Nav.CurrentPage = ShellPage.ThreeDView;
        }

        private void OnSpElementSelected3D(string type, string id)
        {
            if (StructurePlansReady())
            {
                StructurePlansHost.SetExternalSelection(type, id);
                return;
            }

            // Example: selecting an element while the 3D page is shown parks it. A deselect before
            // returning sets the clear flag and drops the selection, so entering the hub replays
            // only the clear.
            _spPendingSelection = true;
            _spPendingClear = false;
            _spPendingSelType = type;
            _spPendingSelId = id;
        }

        private void OnSpElementDeselected3D()
        {
            if (StructurePlansReady())
            {
                StructurePlansHost.ClearExternalSelection();
                return;
            }

            _spPendingClear = true;
            _spPendingSelection = false;
        }

        private void OnSpPlanRefreshRequested()
        {
            if (StructurePlansReady())
            {
                StructurePlansHost.ForceDrawPlan();
                return;
            }

            // Several refresh requests collapse into a single redraw on replay.
            _spPendingRefresh = true;
        }

        private void OnStructurePlansViewInitialized(object? sender, EventArgs e)
        {
            ReplayStructurePlansPending();
        }

        private void OnStructurePlansHostVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the transition to visible triggers a replay. Hiding the host does nothing.
            if (e.NewValue is not true)
                return;

            ReplayStructurePlansPending();
        }

        private void ReplayStructurePlansPending()
        {
            // Both triggers call this method, and it waits until the hub is both visible and
            // initialized, since either event can come first. The redraw runs before the selection
            // is reapplied.
            if (!StructurePlansReady())
                return;

            if (_spPendingRefresh)
            {
                StructurePlansHost.ForceDrawPlan();
                _spPendingRefresh = false;
            }

            if (_spPendingSelection)
            {
                StructurePlansHost.SetExternalSelection(_spPendingSelType, _spPendingSelId);
                _spPendingSelection = false;
            }
            else if (_spPendingClear)
            {
                StructurePlansHost.ClearExternalSelection();
                _spPendingClear = false;
            }
        }

        private void OnProjectReloaded()
        {
            // The flag is raised first, so the StructurePlans case inside ApplyNavigation can
            // normalize if the hub is the current page. Staged sessions are reset before
            // ApplyNavigation so the current page gets fresh ViewModels.
            _wallLabelsNeedNormalization = true;
            ResetStagedSessions();
            ApplyNavigation();

            StructurePlansHost.ResetInitialFit();
            StructurePlansHost.ResetForProjectChange();
            LoadingPlansHost.ResetInitialFit();
            ColumnGroupingHost.ResetForProjectReload();

            // This covers the case where Structure Plans is not the current page. It does nothing
            // if the StructurePlans case already consumed the flag.
            TryNormalizeWallLabels();
        }

        /// <summary>
        /// Force every wall label to Auto once per project. When the hub already
        /// owns its ViewModel it normalizes in place; otherwise a fresh
        /// ViewModel is built for it.
        /// </summary>
        private void TryNormalizeWallLabels()
        {
            if (!_wallLabelsNeedNormalization)
                return;

            if (_bvm is null)
                return;

            // The flag is cleared before the work starts, so normalization is attempted once per
            // reload even if it throws.
            _wallLabelsNeedNormalization = false;

            if (StructurePlansHost.DataContext is not null)
            {
                StructurePlansHost.NormalizeWallLabelsToAuto();
                return;
            }

            // When the hub has no ViewModel yet, one is built only for normalization and is not
            // assigned to the host.
            StructurePlansView.NormalizeWallLabelsToAuto(_bvm.CreateStructurePlansViewModel());
        }

        /// <summary>
        /// Hover close delay: the account popup closes 120ms after the mouse
        /// leaves both the account area and the popup.
        /// </summary>
        private void AccountRegion_MouseEnter(object sender, MouseEventArgs e) => _accountCloseTimer.Stop();

        private void AccountRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            _accountCloseTimer.Stop();
            // Stop followed by Start restarts the countdown, so moving back and forth between the
            // area and the popup keeps pushing the close further out.
            _accountCloseTimer.Start();
        }

        private void AccountCloseTimer_Tick(object? sender, EventArgs e)
        {
            _accountCloseTimer.Stop();

            // If the mouse is back over either element, the popup stays open and the timer is not
            // restarted.
            if (AccountArea.IsMouseOver || PopupRoot.IsMouseOver)
                return;

            _accountVm.IsPopupOpen = false;
        }

        /// <summary>
        /// Account-menu "Sign in". Gated by _signInPromptOpen so a second
        /// prompt is not stacked.
        /// </summary>
        private async System.Threading.Tasks.Task SignInInteractiveAsync()
        {
            var owner = Window.GetWindow(this);
            // Returns without prompting when there is no window or when another prompt is already
            // showing.
            if (owner is null || _signInPromptOpen)
                return;

            _signInPromptOpen = true;
            try
            {
                await DorleVanAccountService.EnsureLoggedInAsync(owner);
            }
            finally
            {
                _signInPromptOpen = false;
            }
        }

        private void PromptSignInAtStartup()
            => ScheduleSignInPrompt(requireNotice: false);

        private void OnAuthStateChangedForSignInPrompt(object? sender, EventArgs e)
            => ScheduleSignInPrompt(requireNotice: true);

        private void OnProtectedActionCompleted(object? sender, EventArgs e)
            => ScheduleSignInPrompt(requireNotice: true);

        private void ScheduleSignInPrompt(bool requireNotice)
        {
            try
            {
                // The prompt is deferred to ApplicationIdle so it appears after pending UI work.
                // Any exception from BeginInvoke is swallowed.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // The returned task is discarded, so this handler does not observe its
                    // failures.
                    _ = PromptSignInIfNeededAsync(requireNotice);
                }));
            }
            catch
            {
            }
        }

        private async System.Threading.Tasks.Task PromptSignInIfNeededAsync(bool requireNotice)
        {
            var owner = _ownerWindow;

            // No prompt is shown unless the owner window is loaded and visible.
            if (owner is null || !owner.IsLoaded || !owner.IsVisible)
                return;

            var session = AuthSessionContext.Instance;
            // requireNotice is false at startup and true for auth-state changes and completed
            // protected actions. The token check is passed as a delegate, so it is read when
            // ShouldPromptSignIn evaluates it.
            if (!AccountSessionVerifier.ShouldPromptSignIn(
                requireNotice,
                session.SignedOutNoticePending,
                () => session.HasToken,
                ProtectedActionRunner.IsActionInProgress,
                _signInPromptOpen))
            {
                return;
            }

            // This shares the prompt flag with the menu's sign-in, so both paths see a prompt that
            // either one has opened.
            _signInPromptOpen = true;
            try
            {
                await DorleVanAccountService.EnsureLoggedInAsync(owner);
            }
            finally
            {
                _signInPromptOpen = false;
            }
        }

        /// <summary>
        /// Shows the suspended-account notice over the owner window.
        /// </summary>
        private void ShowAccountSuspended()
        {
            var owner = _ownerWindow;
            // Without an owner window, the suspended notice is not shown at all.
            if (owner is null)
                return;

            DorleVanDialog.Show(
                owner,
                "Your account is suspended. Contact support.",
                "DorleVan Account",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }

        private System.Threading.Tasks.Task TryAgainInteractiveAsync()
        {
            // The recheck is started synchronously, and a completed task satisfies the menu's
            // asynchronous delegate signature.
            AccountSessionVerifier.Current.Recheck();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Account-menu "Log out". Asks for confirmation (OK/Cancel) first.
        /// </summary>
        private async System.Threading.Tasks.Task SignOutInteractiveAsync()
        {
            var owner = Window.GetWindow(this);
            var confirm = DorleVanDialog.Show(
                owner,
                "Sign out of DorleVan? You will need to sign in again to run protected actions.",
                "Sign out",
                System.Windows.MessageBoxButton.OKCancel,
                System.Windows.MessageBoxImage.Question);

            // Cancel or closing the dialog leaves the session signed in.
            if (confirm != System.Windows.MessageBoxResult.OK)
                return;

            await DorleVanAccountService.SignOutAsync();

            // The confirmation appears only after SignOutAsync has completed.
            DorleVanDialog.Show(
                owner,
                "You have been signed out.",
                "DorleVan Account",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Account-menu "Open DorleVan Portal". Starts the browser and returns.
        /// </summary>
        private async System.Threading.Tasks.Task OpenPortalInteractiveAsync()
        {
            var owner = Window.GetWindow(this);
            var config = ServerConfigService.Load();

            // The policy is checked again against a freshly loaded config at click time, not
            // against the value cached at construction.
            if (!ServerBaseUrlPolicy.IsAllowed(config.BaseUrl))
            {
                DorleVanDialog.Show(
                    owner,
                    ServerBaseUrlPolicy.RejectionMessage(config.BaseUrl),
                    "DorleVan Portal",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                return;
            }

            // Trailing slashes are trimmed so that exactly one slash comes before Portal, whether
            // the base ends in one slash, several, or none.
            var url = config.BaseUrl.TrimEnd('/') + "/Portal";

            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler.
                // Any exception is reported in a warning dialog instead of propagating.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                DorleVanDialog.Show(
                    owner,
                    "Could not open the DorleVan Portal:\n\n" + ex.Message,
                    "DorleVan Portal",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }

            // The method has no other await, so it completes synchronously while keeping the
            // asynchronous signature the account menu expects.
            await System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
