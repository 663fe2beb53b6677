/*
 * Positional record bundling one drawing output's type, level selection, naming and grouping
 * settings.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models;

public record DrawingOutputDto(
    string Type, bool Enabled, bool AllLevels,
    List<string> SelectedLevelNames, string ViewNamePrefix,
    string SheetGroup, string Notes);
