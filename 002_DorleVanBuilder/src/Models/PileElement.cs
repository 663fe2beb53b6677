using System;

namespace DorleVan.Builder.Models;

/// <summary>
/// The flat pile record, with the same fields as <see cref="PileDto"/>. The plans use the
/// canonical <see cref="DorleVan.Builder.Elements.Piles.PileElement"/>, which shares this simple
/// name. The centre is in metres, the sizes in millimetres.
/// </summary>
public class PileElement
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string LevelName { get; set; } = string.Empty;
    public string MaterialName { get; set; } = string.Empty;
    public double X { get; set; }
    public double Y { get; set; }
    public double DiameterMm { get; set; }
    public double LengthMm { get; set; }
}
