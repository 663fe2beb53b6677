namespace DorleVan.Builder.Services.Licensing;

/// <summary>
/// The two kinds of ETABS session receipt: an intent written before the reserve, and an earned
/// receipt written once the run was granted. Stored by name.
/// </summary>
public enum ReceiptState
{
    Intent,
    Earned,
}
