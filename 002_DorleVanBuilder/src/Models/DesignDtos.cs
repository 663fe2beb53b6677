/*
 * Immutable records carry design settings for P-Delta, mass source, beam-column modeling,
 * temperature loads and wall reinforcement, with most settings records holding a list of per-row
 * entries.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models;

public record PDeltaLoadPatternRowDto(string LoadPattern, double ScaleFactor);
public record PDeltaSettingsDto(string Method, List<PDeltaLoadPatternRowDto> Rows, double RelativeConvergenceTolerance = 0.001);
public record MassSourceRowDto(string LoadPattern, double Multiplier);
/// <summary>
/// Omitted flags default to including lateral mass lumped at story levels, without vertical mass.
/// </summary>
public record MassSourceSettingsDto(string Name, List<MassSourceRowDto> Rows, bool IncludeLateralMass = true, bool IncludeVerticalMass = false, bool LumpLateralMassAtStoryLevels = true);
public record BeamColumnModelingSettingsDto(string Method);
/// <summary>
/// TemperatureChange is nullable, so a row can name a pattern without a value.
/// </summary>
public record TemperatureLoadRowDto(string LoadPattern, double? TemperatureChange);
public record TemperatureLoadSettingsDto(List<TemperatureLoadRowDto> Rows);
public record WallReinforcementRowDto(int ThicknessMm, string BarId, double? SpacingMm);
public record WallReinforcementSettingsDto(List<WallReinforcementRowDto> Rows);
