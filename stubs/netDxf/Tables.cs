// Stand-in for the netDxf library (not served): the layer table entry and the block definition.
using netDxf.Entities;

namespace netDxf.Tables
{
    /// <summary>A LAYER table entry. A negative colour number in the file marks the layer as off.</summary>
    public sealed class Layer
    {
        public string Name { get; }
        public bool IsVisible { get; internal set; } = true;
        public AciColor Color { get; internal set; } = new(7);
        public Layer(string name) { Name = name; }
    }
}

namespace netDxf.Blocks
{
    /// <summary>A BLOCK definition: its base point and its entities.</summary>
    public sealed class Block
    {
        public string Name { get; }
        public Vector3 Origin { get; internal set; }
        public List<EntityObject> Entities { get; } = new();
        public Block(string name) { Name = name; }
    }
}

namespace netDxf.Units
{
    /// <summary>The $INSUNITS codes the import tells apart; any other code reads as its number.</summary>
    public enum DrawingUnits
    {
        Unitless = 0,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
    }
}
