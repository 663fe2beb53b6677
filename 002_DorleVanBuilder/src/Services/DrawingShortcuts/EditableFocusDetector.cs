using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DorleVan.Builder.Services.DrawingShortcuts;

public static class EditableFocusDetector
{
    /// <summary>True while keyboard input belongs to an editable field (textboxes, editable combo boxes, in-edit
    /// grid cells) — the drawing accelerators must stand down then. Walks visual→logical ancestors so a
    /// focused element deep inside a template still counts.</summary>
    public static bool IsEditableTarget(DependencyObject? focused)
    {
        // A null start returns false. The walk stops at the first editable ancestor, or at the
        // root with false.
        for (var d = focused; d is not null; d = VisualOrLogicalParent(d))
        {
            switch (d)
            {
                case TextBoxBase:      // TextBox, RichTextBox
                case PasswordBox:
                    return true;
                case ComboBox { IsEditable: true }:
                    return true;
                case DataGridCell { IsEditing: true }:
                    return true;
            }
        }

        return false;
    }

    private static DependencyObject? VisualOrLogicalParent(DependencyObject d)
    {
        // VisualTreeHelper.GetParent throws for anything that is not a Visual or Visual3D. Content
        // elements, and visuals with no visual parent, fall back to the logical parent so the walk
        // continues.
        if (d is Visual or Visual3D)
        {
            var v = VisualTreeHelper.GetParent(d);
            if (v is not null) { return v; }
        }

        return LogicalTreeHelper.GetParent(d);
    }
}
