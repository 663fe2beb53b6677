namespace DorleVan.Builder.Models.ServerAuth;

/// <summary>
/// Reply to a device registration: whether this machine may be used, the device id the server
/// keeps for it, and the reason when it may not.
/// </summary>
public sealed class RegisterDeviceResponse
{
    public bool Allowed { get; set; }
    public int? DeviceId { get; set; }
    public ProtectedActionReasonCode ReasonCode { get; set; }
}
