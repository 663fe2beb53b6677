/*
 * Holds nine snap toggles, all on by default. Each toggle raises PropertyChanged whenever it is
 * set, even to the same value, and SetAll switches every toggle at once.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class SnapOptions : INotifyPropertyChanged
{
    private bool _points            = true;
    private bool _lineEnds          = true;
    private bool _gridIntersections = true;
    private bool _linesAndFrames    = true;
    private bool _edges             = true;
    private bool _perpendicular     = true;
    private bool _intersections     = true;
    private bool _grid              = true;
    private bool _polygonShapes     = true;

    public bool Points            { get => _points;            set { _points           = value; OnPropertyChanged(); } }
    public bool LineEnds          { get => _lineEnds;          set { _lineEnds         = value; OnPropertyChanged(); } }
    public bool GridIntersections { get => _gridIntersections; set { _gridIntersections = value; OnPropertyChanged(); } }
    public bool LinesAndFrames    { get => _linesAndFrames;    set { _linesAndFrames   = value; OnPropertyChanged(); } }
    public bool Edges             { get => _edges;             set { _edges            = value; OnPropertyChanged(); } }
    public bool Perpendicular     { get => _perpendicular;     set { _perpendicular    = value; OnPropertyChanged(); } }
    public bool Intersections     { get => _intersections;     set { _intersections    = value; OnPropertyChanged(); } }
    public bool Grid              { get => _grid;              set { _grid             = value; OnPropertyChanged(); } }
    public bool PolygonShapes     { get => _polygonShapes;     set { _polygonShapes    = value; OnPropertyChanged(); } }

    /// <summary>
    /// The chained assignment runs from right to left: PolygonShapes is set first and Points last.
    /// Each property receives value itself rather than a re-read of a getter. The result is nine
    /// PropertyChanged events, including for toggles that were already at that value.
    /// </summary>
    public void SetAll(bool value)
    {
        Points            = LineEnds          = GridIntersections = LinesAndFrames
        = Edges           = Perpendicular     = Intersections     = Grid = PolygonShapes = value;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
