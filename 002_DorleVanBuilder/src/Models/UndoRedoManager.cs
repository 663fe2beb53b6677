using System.Collections.Generic;

namespace DorleVan.Builder.Models;

/// <summary>
/// One reversible edit; Undo and Redo each apply it in one direction.
/// </summary>
public interface IUndoRedoAction
{
    string Description { get; }
    void Undo();
    void Redo();
}

/// <summary>
/// The undo and redo stacks of the plans. A new action clears the redo stack.
/// </summary>
public class UndoRedoManager
{
    private readonly Stack<IUndoRedoAction> _undo = new();
    private readonly Stack<IUndoRedoAction> _redo = new();

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    public void Push(IUndoRedoAction action)
    {
        _undo.Push(action);
        _redo.Clear();
    }

    /// <summary>
    /// Undoes the latest action and returns its description, or null when there is nothing to undo.
    /// </summary>
    public string? Undo()
    {
        if (!_undo.TryPop(out var action)) return null;
        action.Undo();
        _redo.Push(action);
        return action.Description;
    }

    /// <summary>
    /// Redoes the latest undone action and returns its description, or null when there is nothing
    /// to redo.
    /// </summary>
    public string? Redo()
    {
        if (!_redo.TryPop(out var action)) return null;
        action.Redo();
        _undo.Push(action);
        return action.Description;
    }

    public void Clear()
    {
        _undo.Clear();
        _redo.Clear();
    }
}
