using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// Shared bindable snapshot of the effective server origin for the
/// non-official server banner.
/// </summary>
public sealed class ServerOriginBannerState : INotifyPropertyChanged
{
    /// <summary>
    /// Created and refreshed on first access to the type's statics. That access loads server
    /// settings on the calling thread.
    /// </summary>
    public static ServerOriginBannerState Current { get; } = CreateRefreshed();

    private ServerOriginKind _kind;
    private string _resolvedOrigin = string.Empty;

    private static ServerOriginBannerState CreateRefreshed()
    {
        var state = new ServerOriginBannerState();
        state.Refresh();
        return state;
    }

    /// <summary>
    /// Leaves Kind at Unconfigured (the enum's zero value) and the origin empty until Refresh or
    /// ApplyResolvedOrigin runs.
    /// </summary>
    public ServerOriginBannerState()
    {
    }

    /// <summary>Effective server origin from the last resolved server-settings.json.</summary>
    public string ResolvedOrigin
    {
        get => _resolvedOrigin;
        private set { _resolvedOrigin = value; Raise(); }
    }

    public ServerOriginKind Kind
    {
        get => _kind;
        // IsNonOfficial, BannerText and BannerDetail derive from Kind, so bindings to them are
        // notified here as well.
        private set
        {
            _kind = value;
            Raise();
            Raise(nameof(IsNonOfficial));
            Raise(nameof(BannerText));
            Raise(nameof(BannerDetail));
        }
    }

    /// <summary>True for <see cref="ServerOriginKind.Unconfigured"/> or <see cref="ServerOriginKind.NonOfficial"/>.</summary>
    public bool IsNonOfficial => Kind != ServerOriginKind.Official;

    /// <summary>Fixed banner text for non-official origins.</summary>
    public string BannerText => ServerOriginIdentity.NonOfficialBannerText;

    /// <summary>Secondary text behind the info tooltip.</summary>
    public string BannerDetail => Kind switch
    {
        ServerOriginKind.Unconfigured => "No DorleVan server is configured for this build.",
        ServerOriginKind.NonOfficial => "Connected to " + ResolvedOrigin,
        _ => string.Empty
    };

    public void Refresh()
    {
        string? baseUrl = null;
        // Any exception from Load counts as not configured. A null baseUrl then classifies as
        // Unconfigured.
        try
        {
            baseUrl = ServerConfigService.Load().BaseUrl;
        }
        catch
        {
            // A failed load is treated as "not configured".
        }

        ApplyResolvedOrigin(baseUrl);
    }

    public void ApplyResolvedOrigin(string? baseUrl)
    {
        // Must be set before Kind. Kind's setter raises BannerDetail, which reads ResolvedOrigin,
        // so this order makes bindings see the new origin.
        ResolvedOrigin = string.IsNullOrWhiteSpace(baseUrl) ? "(not configured)" : baseUrl.Trim();
        // Classify gets the untrimmed value, while the displayed origin is trimmed.
        Kind = ServerOriginIdentity.Classify(baseUrl);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Raise([CallerMemberName] string? property = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}
