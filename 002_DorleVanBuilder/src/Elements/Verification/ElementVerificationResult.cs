namespace DorleVan.Builder.Elements.Verification;

/// <summary>
/// The findings of one geometry check: an element passes when Errors is empty.
/// </summary>
public record ElementVerificationResult(List<string> Errors, List<string> Warnings);
