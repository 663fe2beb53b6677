// Stand-in for the Revit API (Autodesk.Revit.UI, .Attributes): not the real library. What an
// add-in's start meets: the application it is loaded by, its ribbon, the command data Revit
// passes to a command, and the task dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded = 0, Failed = -1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public class UIApplication
    {
        internal UIApplication() { }
        public UIDocument ActiveUIDocument { get; internal set; }
        /// <summary>The handle of Revit's main window; windows opened by the add-in are owned by it.</summary>
        public IntPtr MainWindowHandle { get; }
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIControlledApplication
    {
        internal UIControlledApplication() { }
        public ApplicationServices.ControlledApplication ControlledApplication { get; } = new ApplicationServices.ControlledApplication();
        internal List<string> Tabs { get; } = new List<string>();
        internal List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName)) throw new ArgumentException("A tab with this name already exists.");
            Tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Tabs.Contains(tabName)) throw new ArgumentException("No tab with this name exists.");
            var panel = new RibbonPanel(tabName, panelName);
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string tabName, string name) { Name = name; }
        public string Name { get; }
        internal List<PushButtonData> Items { get; } = new List<PushButtonData>();

        /// <summary>Adds the button the data describes (the stand-in's only kind of item).</summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            Items.Add((PushButtonData)itemData);
            return new RibbonItem();
        }
    }

    public abstract class RibbonItemData
    {
    }

    /// <summary>An item added to a ribbon panel.</summary>
    public class RibbonItem
    {
        internal RibbonItem() { }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name; Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public enum TaskDialogResult { Close = 8 }

    public static class TaskDialog
    {
        /// <summary>The stand-in has no screen: the dialog's text goes to the console, and it is closed.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            return TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// The document's selection. With no screen to pick on, a pick returns what is selected when
    /// it starts (as if the user had picked those elements), kept to what the filter allows.
    /// </summary>
    public class Selection
    {
        private readonly Document _document;
        private List<ElementId> _selected = new List<ElementId>();

        internal Selection(Document document) { _document = document; }

        public ICollection<ElementId> GetElementIds() => _selected.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _selected = elementIds.ToList();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            _selected.Select(_document.GetElement).Where(e => e != null && selectionFilter.AllowElement(e))
                .Select(e => new Reference(e)).ToList();
    }
}
