/*
 * Wraps two caller-supplied delegates as an undo/redo action: Undo and Redo invoke the stored
 * callbacks, and a description string is kept alongside them.
 */
namespace DorleVan.Builder.Models;

public sealed class DelegateUndoRedoAction : IUndoRedoAction
{
    private readonly Action _undo;
    private readonly Action _redo;

    public string Description { get; }

    public DelegateUndoRedoAction(string description, Action onUndo, Action onRedo)
    {
        Description = description;
        _undo = onUndo;
        _redo = onRedo;
    }

    public void Undo() => _undo();

    public void Redo() => _redo();
}
