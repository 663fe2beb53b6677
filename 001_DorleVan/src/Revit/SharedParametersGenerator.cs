using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DorleVan.Services.Electrical;

namespace DorleVan;

/// <summary>
/// The add-in's shared parameters: the beam width and height parameters the settings name (on
/// structural framing) and the loading plans' LoadingMark (on views), in the DorleVan group of the
/// add-in's shared parameter file.
/// </summary>
public class SharedParametersGenerator
{
    public const string GroupName = "DorleVan";

    private readonly Document _doc;

    public SharedParametersGenerator(Document doc) { _doc = doc; }

    public static string SharedParametersFile => Path.Combine(AppSettings.FolderPath, "DorleVanSharedParameters.txt");

    /// <summary>Writes an empty shared parameter file (header only) when there is none yet.</summary>
    public static void EnsureSharedParametersFile()
    {
        if (File.Exists(SharedParametersFile)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(SharedParametersFile));
        File.WriteAllLines(SharedParametersFile, new[]
        {
            "# This is a Revit shared parameter file.",
            "# Do not edit manually.",
            "*META\tVERSION\tMINVERSION",
            "META\t2\t1",
            "*GROUP\tID\tNAME",
            "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE",
        });
    }

    private static IEnumerable<(string Name, ForgeTypeId Spec, BuiltInCategory Category)> Parameters() => new[]
    {
        (AppSettings.BeamWidthParameterName, SpecTypeId.Length, BuiltInCategory.OST_StructuralFraming),
        (AppSettings.BeamHeightParameterName, SpecTypeId.Length, BuiltInCategory.OST_StructuralFraming),
        (LoadingPlanConstants.LoadingMarkParameter, SpecTypeId.String.Text, BuiltInCategory.OST_Views),
    };

    /// <summary>
    /// Adds the parameters the file lacks to it and binds each to its category in the document,
    /// in one transaction. Revit's shared parameter file setting is put back afterwards.
    /// </summary>
    public void GenerateSharedParameters(string path)
    {
        EnsureSharedParametersFile();
        Application app = _doc.Application;
        string previous = app.SharedParametersFilename;
        app.SharedParametersFilename = path;
        try
        {
            DefinitionFile file = app.OpenSharedParameterFile()
                ?? throw new InvalidOperationException("The shared parameter file could not be opened: " + path);
            DefinitionGroup group = file.Groups.get_Item(GroupName) ?? file.Groups.Create(GroupName);

            using var transaction = new Transaction(_doc, "DorleVan: install shared parameters");
            transaction.Start();
            foreach (var (name, spec, category) in Parameters())
            {
                Definition definition = group.Definitions.get_Item(name)
                    ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, spec));
                if (_doc.ParameterBindings.Contains(definition)) continue;
                CategorySet categories = app.Create.NewCategorySet();
                categories.Insert(Category.GetCategory(_doc, category));
                _doc.ParameterBindings.Insert(definition, app.Create.NewInstanceBinding(categories), GroupTypeId.Data);
            }
            transaction.Commit();
        }
        finally
        {
            app.SharedParametersFilename = previous;
        }
    }
}
