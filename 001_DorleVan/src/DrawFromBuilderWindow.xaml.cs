/*
 * Runs a single reusable window around a BuilderBridgeController: the Refresh button asks it to
 * test and connect, the Draw button checks for an installation and asks it to import, and the
 * controller's events report back. The handlers and the events all write through SetStatus, which
 * sets the one-line status text and colour, and AppendMessage, which adds coloured rows to
 * MessageList. The status is saved while the bridge waits and put back afterwards. The finally
 * blocks of both buttons turn a leftover waiting status into a connection-failure status, and
 * SetBusy keeps the two actions from overlapping.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using DorleVan.Services;
using AppStrings = DorleVan.AppStringCatalog;

namespace DorleVan
{
    /// <summary>
    /// "Draw from Builder" window: connects Revit to the ETABS Builder
    /// sidecar, imports every editable Builder element as native Revit
    /// structural elements, and keeps the user informed with detailed
    /// status/logging feedback at every step.
    /// </summary>
    public partial class DrawFromBuilderWindow : Window
    {
        /// <summary>
        /// Holds the open window: Open reuses it, and the Closed handler clears it.
        /// </summary>
        private static DrawFromBuilderWindow _instance;
        private readonly BuilderBridgeController _controller = new BuilderBridgeController();
        /// <summary>
        /// True while a Refresh or Draw run is in progress; both click handlers return at once when
        /// it is set, so a second click cannot start an overlapping run.
        /// </summary>
        private bool _uiBusy;

        // Remembers the status a wait notification found so it can be put back
        // once the bridge says the wait is over.
        private string _statusBeforeWait;
        private Brush _brushBeforeWait;

        public DrawFromBuilderWindow()
        {
            InitializeComponent();
            ThemeManager.ApplyTheme(this, AppSettings.UiTheme);
            DorleVanLog.AttachToWindow(this);

            // StatusMessage goes to the one-argument AppendMessage, so the colour of those lines
            // is inferred from their text by DetectSeverity.
            _controller.StatusMessage += AppendMessage;
            _controller.ConnectionFailed += OnConnectionFailed;
            _controller.ImportFailed += OnImportFailed;
            _controller.ImportCompleted += OnImportCompleted;
            _controller.ImportReleased += OnImportReleased;
            _controller.BridgeWaitStarted += OnBridgeWaitStarted;
            _controller.BridgeWaitEnded += OnBridgeWaitEnded;
            _controller.VersionRefused += OnVersionRefused;
        }

        /// <summary>
        /// Reveals the downloads button; nothing in this class hides it again afterwards.
        /// </summary>
        private void OnVersionRefused()
        {
            DownloadsButton.Content = AppStringCatalog.ShowDownloads;
            DownloadsButton.Visibility = Visibility.Visible;
        }

        private void DownloadsButton_Click(object sender, RoutedEventArgs e)
        {
            ManualDownloadsWindow.Open();
        }

        private void OnBridgeWaitStarted()
        {
            // If the status already reads the waiting text, as DrawButton_Click sets it before its
            // request, the snapshot is that same waiting text.
            _statusBeforeWait = StatusText.Text;
            _brushBeforeWait = StatusText.Foreground;
            SetStatus(AppStrings.DrawWaitingForETABS(), WaitingBrush);
        }

        private void OnBridgeWaitEnded()
        {
            // Restores only if the waiting text is still showing; a status set by another handler
            // during the wait, such as OnConnectionFailed, is kept.
            if (StatusText.Text == AppStrings.DrawWaitingForETABS())
            {
                StatusText.Text = _statusBeforeWait;
                StatusText.Foreground = _brushBeforeWait;
            }
        }

        /// <summary>
        /// Centralised UI status colours, resolved from the active theme so the
        /// window follows the shared theme switch.
        /// </summary>
        private Brush NotConnectedBrush => TryFindResource(DorleVanTheme.AccentOrangeKey) as Brush ?? FallbackTextBrush;

        private Brush ConnectedBrush => TryFindResource(DorleVanTheme.BuilderAccentKey) as Brush ?? FallbackTextBrush;

        private Brush WaitingBrush => TryFindResource(DorleVanTheme.AccentBlueKey) as Brush ?? FallbackTextBrush;

        private Brush NeutralBrush => TryFindResource(DorleVanTheme.BorderLightKey) as Brush ?? FallbackTextBrush;

        /// <summary>
        /// Last-resort brush if a theme is somehow missing these keys -
        /// a near-white text colour, so the worst case is still legible.
        /// </summary>
        private static readonly Brush FallbackTextBrush = CreateFallbackTextBrush();

        private static Brush CreateFallbackTextBrush()
        {
            // Freezing makes the shared static brush read-only and usable from any thread.
            var brush = new SolidColorBrush(Color.FromRgb(0xE6, 0xEC, 0xF5));
            brush.Freeze();
            return brush;
        }

        public static void Open(IntPtr ownerHandle)
        {
            // A repeat call restores a minimised window and activates it; the owner handle passed
            // in that case is ignored.
            if (_instance != null)
            {
                if (_instance.WindowState == WindowState.Minimized)
                    _instance.WindowState = WindowState.Normal;
                _instance.Activate();
                return;
            }

            _instance = new DrawFromBuilderWindow();
            // A zero handle means no owner; otherwise WindowInteropHelper sets the native owner
            // window.
            if (ownerHandle != IntPtr.Zero)
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(_instance);
                helper.Owner = ownerHandle;
            }
            // Clearing the static on close lets the next Open build a fresh window, since a closed
            // WPF window cannot be shown again.
            _instance.Closed += (_, _) => _instance = null;
            _instance.Show();
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (_uiBusy) return;
            SetBusy(true);
            try
            {
                // Outcomes reach the UI through the controller events subscribed in the
                // constructor, not through a return value.
                await LorriViobe.Track(AppStrings.ActivityBuilderTestRun(), () => _controller.TestAndConnectAsync());

                if (AuthStatusService.Instance.SignedOutNoticePending)
                    VerificationWindow.Show(this);
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, since an async void handler has no
                // caller to receive them.
                AppendMessage(AppStrings.ErrorFormat(AppStrings.ErrorCode(), ex));
            }
            finally
            {
                // A waiting text still showing here means no handler replaced it, because an
                // exception cut the run short or no event arrived, so it becomes the
                // connection-failed status.
                if (StatusText.Text == AppStrings.DrawWaitingForETABS())
                    SetStatus(AppStrings.DrawConnectionFailed(), NotConnectedBrush);
                SetBusy(false);
            }
        }

        private async void DrawButton_Click(object sender, RoutedEventArgs e)
        {
            if (_uiBusy) return;
            SetBusy(true);
            try
            {
                // With no installation found, a warning is logged and the method returns; the
                // finally block still re-enables the buttons.
                var installation = ETABSInstallationLocator.FindInstalledVersion();
                if (string.IsNullOrEmpty(installation))
                {
                    AppendMessage(AppStrings.BuilderNotInstalled(), MessageSeverity.Warning);
                    return;
                }

                SetStatus(AppStrings.DrawWaitingForETABS(), WaitingBrush);
                AppendMessage(AppStrings.DrawImportStarted());

                var result = await LorriViobe.Track(AppStrings.ActivityBuilderImport(), () => _controller.RequestImportAsync());
                // A failed result logs its ErrorMessage after the connection-failed prefix, which
                // DetectSeverity maps to Error.
                if (!result.Success)
                {
                    SetStatus(AppStrings.DrawConnectionFailed(), NotConnectedBrush);
                    AppendMessage(AppStrings.DrawConnectionFailed() + result.ErrorMessage);
                }
                else
                {
                    SetStatus(AppStrings.DrawTitle(), ConnectedBrush);
                    AppendMessage(AppStrings.DrawImportSucceeded());
                }
            }
            catch (Exception ex)
            {
                AppendMessage(AppStrings.ErrorFormat(AppStrings.ErrorCode(), ex));
            }
            finally
            {
                if (StatusText.Text == AppStrings.DrawWaitingForETABS())
                    SetStatus(AppStrings.DrawConnectionFailed(), NotConnectedBrush);
                SetBusy(false);
            }
        }

        /// <summary>
        /// Surfaces a bridge connection failure in the status line and the log.
        /// </summary>
        private void OnConnectionFailed(string error)
        {
            SetStatus(AppStrings.DrawConnectionFailed(), NotConnectedBrush);
            // The connection-failed prefix on this text makes DetectSeverity choose Error.
            AppendMessage(AppStrings.DrawConnectionFailed() + error);
        }

        private void OnImportFailed(string error)
        {
            // The import-failed prefix makes DetectSeverity choose Error.
            AppendMessage(AppStrings.DrawImportFailed() + error);
        }

        private void OnImportCompleted(BuilderImportReport report)
        {
            SetStatus(AppStrings.DrawTitle(), ConnectedBrush);
            AppendMessage(AppStrings.DrawImportComplete(), MessageSeverity.Success);
            // Each line is the category label, the created count, the shared separator, then the
            // skipped count; LevelsCreated 3 and LevelsSkipped 1 give the levels label, 3, the
            // separator and 1. Their colour is inferred from the text.
            AppendMessage(AppStrings.DrawSummaryLevels() + report.LevelsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.LevelsSkipped);
            AppendMessage(AppStrings.DrawSummaryGrids() + report.GridsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.GridsSkipped);
            AppendMessage(AppStrings.DrawSummaryColumns() + report.ColumnsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.ColumnsSkipped);
            AppendMessage(AppStrings.DrawSummaryBeams() + report.BeamsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.BeamsSkipped);
            AppendMessage(AppStrings.DrawSummaryWalls() + report.WallsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.WallsSkipped);
            AppendMessage(AppStrings.DrawSummaryRetainingWalls() + report.RetainingWallsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.RetainingWallsSkipped);
            AppendMessage(AppStrings.DrawSummarySlabs() + report.SlabsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.SlabsSkipped);
            AppendMessage(AppStrings.DrawSummaryOpenings() + report.OpeningsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.OpeningsSkipped);
            AppendMessage(AppStrings.DrawSummaryFoundations() + report.FoundationsCreated + AppStrings.DrawSummaryCreatedSkipped() + report.FoundationsSkipped);
            // Warnings, then errors, then plain messages, each with an explicit severity so their
            // colour does not rest on text matching; an empty list adds nothing.
            foreach (string warning in report.Warnings)
                AppendMessage(AppStrings.DrawSummaryWarning() + warning, MessageSeverity.Warning);
            foreach (string error in report.Errors)
                AppendMessage(AppStrings.DrawSummaryError() + error, MessageSeverity.Error);
            foreach (string message in report.Messages)
                AppendMessage(message, MessageSeverity.Info);
        }

        private void OnImportReleased(BuilderImportReport report)
        {
            // Uses the connection-failed text with the neutral colour instead of the orange used
            // for failures, and shows no summary counts.
            SetStatus(AppStrings.DrawConnectionFailed(), NeutralBrush);
            AppendMessage(AppStrings.DrawImportReleased(), MessageSeverity.Warning);
            foreach (string warning in report.Warnings)
                AppendMessage(AppStrings.DrawSummaryWarning() + warning, MessageSeverity.Warning);
            foreach (string error in report.Errors)
                AppendMessage(AppStrings.DrawSummaryError() + error, MessageSeverity.Error);
            foreach (string message in report.Messages)
                AppendMessage(message, MessageSeverity.Info);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SetBusy(bool busy)
        {
            _uiBusy = busy;
            RefreshButton.IsEnabled = !busy;
            DrawButton.IsEnabled = !busy;
        }

        private void SetStatus(string text, Brush brush)
        {
            StatusText.Text = text;
            StatusText.Foreground = brush;
        }

        /// <summary>
        /// Maps a log message's severity to the matching theme brush, resolved
        /// at call time so a theme switch made while the window is open is
        /// picked up.
        /// </summary>
        private Brush BrushFor(MessageSeverity severity)
        {
            // Info has no accent key and takes the primary text colour; a missing accent resource
            // also falls through to it, and a missing primary brush to FallbackTextBrush.
            string key = severity == MessageSeverity.Error ? DorleVanTheme.AccentRedKey
                : severity == MessageSeverity.Warning ? DorleVanTheme.AccentOrangeKey
                : severity == MessageSeverity.Success ? DorleVanTheme.BuilderAccentKey
                : null;
            if (key != null && TryFindResource(key) is Brush specific)
                return specific;
            return TryFindResource(DorleVanTheme.TextPrimaryKey) as Brush ?? FallbackTextBrush;
        }

        private static MessageSeverity DetectSeverity(string message)
        {
            if (string.IsNullOrEmpty(message)) return MessageSeverity.Info;
            // Checks run in order and the first match wins, all ordinal and case-insensitive: the
            // warning prefix, then the error prefixes or the unknown-error text anywhere, then the
            // import-complete text anywhere for Success. A message starting with the warning
            // prefix is a Warning even if it also contains the unknown-error text.
            if (message.StartsWith(AppStrings.DrawSummaryWarning(), StringComparison.OrdinalIgnoreCase)) return MessageSeverity.Warning;
            if (message.StartsWith(AppStrings.DrawSummaryError(), StringComparison.OrdinalIgnoreCase)
                || message.StartsWith(AppStrings.DrawImportFailed(), StringComparison.OrdinalIgnoreCase)
                || message.StartsWith(AppStrings.DrawConnectionFailed(), StringComparison.OrdinalIgnoreCase)
                || message.IndexOf(AppStrings.DrawUnknownError(), StringComparison.OrdinalIgnoreCase) >= 0)
                return MessageSeverity.Error;
            if (message.IndexOf(AppStrings.DrawImportComplete(), StringComparison.OrdinalIgnoreCase) >= 0) return MessageSeverity.Success;
            return MessageSeverity.Info;
        }

        private void AppendMessage(string message)
        {
            AppendMessage(message, DetectSeverity(message));
        }

        private void AppendMessage(string message, MessageSeverity severity)
        {
            // The brush is resolved when the entry is added and stored on it.
            var entry = new LogEntry { Text = message, Foreground = BrushFor(severity) };
            MessageList.Items.Add(entry);
            // Scrolls to the newest row so the latest message stays in view.
            if (MessageList.Items.Count > 0)
                MessageList.ScrollIntoView(MessageList.Items[MessageList.Items.Count - 1]);
        }

        /// <summary>
        /// Set explicitly by callers or inferred by DetectSeverity; BrushFor turns it into a
        /// colour.
        /// </summary>
        private enum MessageSeverity
        {
            Info,
            Success,
            Warning,
            Error
        }

        /// <summary>
        /// One row of MessageList: its text and the brush resolved for it.
        /// </summary>
        private sealed class LogEntry
        {
            public string Text { get; set; }
            public Brush Foreground { get; set; }
        }
    }
}
