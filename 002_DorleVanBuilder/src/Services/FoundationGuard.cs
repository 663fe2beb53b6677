using System;
using System.Collections.Generic;
using System.Linq;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.EtabsDirect;

namespace DorleVan.Builder.Services;

/// <summary>
/// Refuses every foundation type, so no foundation element reaches the built model.
/// </summary>
public static class FoundationGuard
{
    /// <summary>The refusal message.</summary>
    public static string RefusalMessage => "Foundation elements are not supported for building. It cannot be built";

    /// <summary>Every defined foundation type.</summary>
    public static IReadOnlyList<FoundationType> RefusedFoundationTypes { get; } = Enum.GetValues<FoundationType>();

    /// <summary>True when the foundation type is refused.</summary>
    public static bool IsRefusedFoundationType(FoundationType foundationType) =>
        RefusedFoundationTypes.Contains(foundationType) || !Enum.IsDefined(foundationType);

    /// <summary>
    /// The refusal message when any element is a foundation, or null when none is.
    /// </summary>
    public static string? CheckFoundations(IEnumerable<FoundationElement>? foundationElements)
    {
        // A missing list is treated as having no foundations, not as a refusal.
        if (foundationElements is null)
        {
            return null;
        }

        // Null entries are skipped. Every defined type is refused, and undefined values are
        // refused too, so any non-null element blocks the build. An empty sequence returns null.
        return foundationElements.Any(f => f is not null && IsRefusedFoundationType(f.FoundationType))
            ? RefusalMessage
            : null;
    }

    /// <summary>Builds the blocked result that carries the given message.</summary>
    public static ReportResult BlockedResult(string refusalMessage)
    {
        // Blocked and Success are set together, so callers that test either one see the failure.
        // The message goes into both Errors and ReportText.
        return new ReportResult
        {
            Blocked = true,
            Success = false,
            SafetyStatus = StringLookup.Resolve(ConstantTables.DataBlock684.Bytes68, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            Errors = { refusalMessage },
            ReportText = refusalMessage
        };
    }
}
