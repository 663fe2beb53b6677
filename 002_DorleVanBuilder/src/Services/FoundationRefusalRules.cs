/*
 * Decides whether an export must be refused. When any non-null foundation's type, trimmed and
 * compared case-insensitively, names one of FoundationGuard's refused types, the guard's refusal
 * message is returned; otherwise the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Builder.Services;

public static class FoundationRefusalRules
{
    public static string RefusalMessage => FoundationGuard.RefusalMessage;

    public static string? ExportRefusalMessage(BuilderRevitExportModel? model)
    {
        return FoundationRefusalMessage(model?.Foundations);
    }

    public static string? FoundationRefusalMessage(IReadOnlyCollection<BuilderRevitFoundationExport>? foundations)
    {
        // A null collection, an empty one, or one holding only null entries yields null, meaning
        // no refusal.
        if (foundations is null || !foundations.Any(static f =>
            f is not null && IsRestrictedFoundation(f.FoundationType)))
        {
            return null;
        }

        return RefusalMessage;
    }

    public static bool IsRestrictedFoundation(string? role)
    {
        return RestrictedFoundationTypes.Contains(role?.Trim() ?? string.Empty, StringComparer.OrdinalIgnoreCase);
    }

    public static readonly IReadOnlyList<string> RestrictedFoundationTypes =
        FoundationGuard.RefusedFoundationTypes.Select(static t => t.ToString()).ToArray();
}
