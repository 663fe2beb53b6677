using System.Text;

namespace DorleVan.Builder.Tests.Cad;

/// <summary>Writes the small DXF drawings the CAD tests import.</summary>
internal static class DxfFiles
{
    /// <summary>
    /// Writes an ASCII DXF file from "code value" lines (one group a line) and returns its path. The file is
    /// deleted when the test process ends.
    /// </summary>
    public static string Write(string groups)
    {
        var sb = new StringBuilder();
        foreach (var line in groups.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            int space = line.IndexOf(' ');
            sb.Append(line[..space]).Append("\r\n").Append(line[(space + 1)..]).Append("\r\n");
        }
        var path = Path.Combine(Path.GetTempPath(), $"dorlevan-cad-{Guid.NewGuid():N}.dxf");
        File.WriteAllText(path, sb.ToString());
        AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(path);
        return path;
    }

    /// <summary>A header with the given $INSUNITS code and a layer table (WALLS red, HATCH green and off), then
    /// the given BLOCKS and ENTITIES content.</summary>
    public static string Drawing(int insUnits, string entities, string blocks = "") => Write($"""
        0 SECTION
        2 HEADER
        9 $ACADVER
        1 AC1015
        9 $INSUNITS
        70 {insUnits}
        0 ENDSEC
        0 SECTION
        2 TABLES
        0 TABLE
        2 LAYER
        0 LAYER
        2 0
        62 7
        0 LAYER
        2 WALLS
        62 1
        0 LAYER
        2 HATCH
        62 -3
        0 ENDTAB
        0 ENDSEC
        0 SECTION
        2 BLOCKS
        {blocks}
        0 ENDSEC
        0 SECTION
        2 ENTITIES
        {entities}
        0 ENDSEC
        0 EOF
        """);

    /// <summary>A closed square polyline boundary path of a HATCH.</summary>
    public static string SquarePath(double x0, double y0, double x1, double y1) => FormattableString.Invariant($"""
        92 2
        72 0
        73 1
        93 4
        10 {x0}
        20 {y0}
        10 {x1}
        20 {y0}
        10 {x1}
        20 {y1}
        10 {x0}
        20 {y1}
        97 0
        """) + "\n";
}
