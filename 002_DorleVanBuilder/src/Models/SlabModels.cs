/*
 * Defines slab data. SlabPolygon and SlabOpening are plain holders without change notification;
 * each gets a new GUID string Id at construction and a point list for its outline.
 * SlabTypeDefinition and SlabUsageDefinition raise PropertyChanged on every set so they can be
 * edited in bound views. A usage adds its four superimposed dead load parts into a derived total.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class SlabPolygon
{
    /// <summary>
    /// A new GUID string for each instance; because the setter is public, loaded data can replace
    /// it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public List<BuilderPoint> Points { get; set; } = new List<BuilderPoint>();
    public string SlabType { get; set; } = string.Empty;
    public string LevelName { get; set; } = string.Empty;
    public double ThicknessMm { get; set; }
    public string UsageName { get; set; } = "Define Later";
    public string MaterialName { get; set; } = "Concrete";
    public SlabDrawingMode DrawingMode { get; set; }
    public SlabStructuralType StructuralType { get; set; }
    /// <summary>
    /// Openings and Points start as empty lists, so a new slab can take items without first
    /// creating them.
    /// </summary>
    public List<SlabOpening> Openings { get; set; } = new List<SlabOpening>();
}

public class SlabOpening
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string LevelName { get; set; } = string.Empty;
    public string ParentSlabId { get; set; } = string.Empty;
    public List<BuilderPoint> Points { get; set; } = new List<BuilderPoint>();
    public string BottomLevelName { get; set; } = string.Empty;
    public string TopLevelName { get; set; } = string.Empty;
    /// <summary>
    /// A new opening reaches 500 mm below and 500 mm above by default, as a negative and a positive
    /// offset.
    /// </summary>
    public double BottomOffsetMm { get; set; } = -500;
    public double TopOffsetMm { get; set; } = 500;
    public SlabDrawingMode DrawingMode { get; set; }
}

public class SlabTypeDefinition : INotifyPropertyChanged
{
    private string _name = string.Empty;
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }

    private double _thicknessMm;
    public double ThicknessMm { get => _thicknessMm; set { _thicknessMm = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

public class SlabUsageDefinition : INotifyPropertyChanged
{
    private string _name = string.Empty;
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }

    private double _sdl;
    /// <summary>
    /// Changing this load, or the finish, partition or MEP load, also announces TotalSdlKNPerM2,
    /// because the total reads all four. The live load is not part of the total and notifies only
    /// itself.
    /// </summary>
    public double SuperDeadLoadKNPerM2 { get => _sdl; set { _sdl = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalSdlKNPerM2)); } }

    private double _ll;
    public double LiveLoadKNPerM2 { get => _ll; set { _ll = value; OnPropertyChanged(); } }

    private double _finish;
    public double FinishLoadKNPerM2 { get => _finish; set { _finish = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalSdlKNPerM2)); } }

    private double _partition;
    public double PartitionLoadKNPerM2 { get => _partition; set { _partition = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalSdlKNPerM2)); } }

    private double _mep;
    public double MepLoadKNPerM2 { get => _mep; set { _mep = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalSdlKNPerM2)); } }

    /// <summary>
    /// Computed on every read, for example 1.0 + 1.5 + 1.0 + 0.5 gives 4.0 kN/m².
    /// </summary>
    public double TotalSdlKNPerM2 => SuperDeadLoadKNPerM2 + FinishLoadKNPerM2 + PartitionLoadKNPerM2 + MepLoadKNPerM2;

    /// <summary>
    /// A new usage starts with load pattern names SDL and LL1.
    /// </summary>
    private string _sdlPattern = "SDL";
    public string SuperDeadLoadPatternName { get => _sdlPattern; set { _sdlPattern = value; OnPropertyChanged(); } }

    private string _llPattern = "LL1";
    public string LiveLoadPatternName { get => _llPattern; set { _llPattern = value; OnPropertyChanged(); } }

    private string _concreteMaterial = string.Empty;
    /// <summary>
    /// Concrete and rebar material names a slab takes when this usage is chosen for it.
    /// </summary>
    public string ConcreteMaterial { get => _concreteMaterial; set { _concreteMaterial = value; OnPropertyChanged(); } }

    private string _rebarMaterial = string.Empty;
    public string RebarMaterial { get => _rebarMaterial; set { _rebarMaterial = value; OnPropertyChanged(); } }

    /// <summary>
    /// Returns only Name, so anything that shows the object as text shows the usage name.
    /// </summary>
    public override string ToString() => Name;

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
