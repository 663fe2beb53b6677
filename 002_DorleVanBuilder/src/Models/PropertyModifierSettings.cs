/*
 * Holds the frame and area modifier lists plus the choice of how modifiers are assigned. That
 * choice is also exposed as two booleans derived from one field, so only one can read true at a
 * time.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class PropertyModifierSettings : INotifyPropertyChanged
{
    public ObservableCollection<FramePropertyModifier> FrameModifiers { get; } = new();
    public ObservableCollection<AreaPropertyModifier> AreaModifiers { get; } = new();

    private ModifierAssignmentMethod _assignmentMethod = ModifierAssignmentMethod.AssignInSectionDefinition;
    public ModifierAssignmentMethod AssignmentMethod
    {
        get => _assignmentMethod;
        // Both boolean flags are computed from the field, so change notifications are raised for
        // them too; otherwise their bindings would keep stale values.
        set { _assignmentMethod = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsAssignToElements)); OnPropertyChanged(nameof(IsAssignInSectionDefinition)); }
    }

    public bool IsAssignToElements
    {
        get => _assignmentMethod == ModifierAssignmentMethod.AssignToElements;
        // Setting false is ignored. The method only changes when the other flag is set true, so
        // clearing a flag never leaves no method chosen.
        set { if (value) AssignmentMethod = ModifierAssignmentMethod.AssignToElements; }
    }

    public bool IsAssignInSectionDefinition
    {
        get => _assignmentMethod == ModifierAssignmentMethod.AssignInSectionDefinition;
        set { if (value) AssignmentMethod = ModifierAssignmentMethod.AssignInSectionDefinition; }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
