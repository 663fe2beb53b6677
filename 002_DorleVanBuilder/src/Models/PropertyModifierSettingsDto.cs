/*
 * Records carrying modifier settings as plain values: the assignment method as a string and one
 * list each of frame and area modifiers.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models;

/// <summary>
/// Per-element-type modifier assignments for frame and area elements.
/// </summary>
public record PropertyModifierSettingsDto(
    string AssignmentMethod,
    List<FrameModifierDto> FrameModifiers,
    List<AreaModifierDto> AreaModifiers);

/// <summary>
/// One area element's modifiers: a mode string plus ten factors covering membrane, bending, shear,
/// mass and weight.
/// </summary>
public record AreaModifierDto(
    string ElementName,
    string Mode,
    double MembraneF11,
    double MembraneF22,
    double MembraneF12,
    double BendingM11,
    double BendingM22,
    double BendingM12,
    double ShearV13,
    double ShearV23,
    double Mass,
    double Weight);
