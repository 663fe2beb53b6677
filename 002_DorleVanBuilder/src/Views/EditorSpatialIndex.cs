using System.Collections.Generic;
using System.Windows;
using DorleVan.Builder.Elements.Beams;

namespace DorleVan.Builder.Views;

/// <summary>
/// The plan editor's record of where the beams it adds and removes lie: each beam's plan extent,
/// kept current as the editor splits and restores beams.
/// </summary>
internal sealed class EditorSpatialIndex
{
    private readonly Dictionary<BeamElement, Rect> _bounds = new();

    public void Update(BeamElement beam) =>
        _bounds[beam] = new Rect(new Point(beam.Geometry.StartX, beam.Geometry.StartY), new Point(beam.Geometry.EndX, beam.Geometry.EndY));

    public void Remove(BeamElement beam) => _bounds.Remove(beam);
}
