namespace DorleVan.Builder.Services.Undo;

/// <summary>
/// Holds no state of its own. Undo and Redo just invoke the supplied delegates, so each call runs
/// them again.
/// </summary>
public sealed class DelegateUndoRedoAction : IUndoRedoAction
{
    private readonly Action _undo;
    private readonly Action _redo;

    public string Description { get; }

    public DelegateUndoRedoAction(string description, Action undo, Action redo)
    {
        Description = description;
        _undo = undo;
        _redo = redo;
    }

    public void Undo() => _undo();

    public void Redo() => _redo();
}
