/*
 * Positional record grouping a list of column exports with a list of beam exports.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Services;

public record BuilderRevitElementsExport(
    List<BuilderRevitColumnExport> Columns,
    List<BuilderRevitBeamExport> Beams);
