using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorleVan;

namespace RevitExample
{
    /// <summary>
    /// Plays Revit 2026 for DorleVan: loads the add-in (OnStartup adds the ribbon), opens a small
    /// project (two levels, a grid of four axes, the plan, section and drafting view types) and runs
    /// the ribbon command named on the command line (default FramingPlans) as Revit runs a button's
    /// command. The command's window opens; what was made in the project is listed after it closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var ribbon = new UIControlledApplication();
            Result started = new DorleVanApp().OnStartup(ribbon);
            Console.WriteLine($"OnStartup: {started}; tab {string.Join(", ", ribbon.Tabs)}");
            foreach (RibbonPanel panel in ribbon.Panels)
                Console.WriteLine($"  {panel.Name}: {string.Join(", ", panel.Items.Select(b => b.Text))}");

            string name = args.Length > 0 ? args[0] : "FramingPlans";
            PushButtonData button = ribbon.Panels.SelectMany(p => p.Items)
                .FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                Console.WriteLine("No button named " + name + ".");
                return 2;
            }

            Document doc = Project();
            var data = new ExternalCommandData(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
            string message = string.Empty;
            Result result = command.Execute(data, ref message, new ElementSet());
            Console.WriteLine($"{button.Text}: {result} {message}");

            foreach (View view in new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate))
                Console.WriteLine($"  view {view.Name} ({view.ViewType}, 1:{view.Scale})");
            return result == Result.Succeeded ? 0 : 1;
        }

        private static Document Project()
        {
            var doc = new Document("Example project");
            doc.Seed(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
            doc.Seed(new ViewFamilyType { Name = "Structural Plan", ViewFamily = ViewFamily.StructuralPlan });
            doc.Seed(new ViewFamilyType { Name = "Building Section", ViewFamily = ViewFamily.Section });
            doc.Seed(new ViewFamilyType { Name = "Drafting View", ViewFamily = ViewFamily.Drafting });
            doc.Seed(new View { Name = "TL4", IsTemplate = true, ViewType = ViewType.EngineeringPlan, Scale = 100 });
            using (var t = new Transaction(doc, "Example project"))
            {
                t.Start();
                Level.Create(doc, 0).Name = "Ground";
                Level.Create(doc, UnitUtils.ConvertToInternalUnits(3.5, UnitTypeId.Meters)).Name = "First";
                double m(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Meters);
                Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, m(12), 0))).Name = "A";
                Grid.Create(doc, Line.CreateBound(new XYZ(m(8), 0, 0), new XYZ(m(8), m(12), 0))).Name = "B";
                Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(m(8), 0, 0))).Name = "1";
                Grid.Create(doc, Line.CreateBound(new XYZ(0, m(12), 0), new XYZ(m(8), m(12), 0))).Name = "2";
                t.Commit();
            }
            return doc;
        }
    }
}
