namespace DorleVan.Builder.Models.Licensing;

/// <summary>
/// Body of the licence consume route. Builder has no caller of the route, so no field of the
/// request is known from its code.
/// </summary>
public sealed class ConsumeSessionRequest
{
}

/// <summary>
/// Reply of the licence consume route: allowed, or refused with a reason code.
/// </summary>
public sealed class ConsumeSessionResponse : IBusinessResult
{
    public bool Allowed { get; set; }
    public ProtectedActionReasonCode ReasonCode { get; set; }
}
