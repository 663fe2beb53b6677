using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorleVan
{
    /// <summary>
    /// Reads the Revit JSON that DorleVan Builder exports (to a file, or as the package its bridge
    /// sends). Content that is JSON but no Builder project raises InvalidOperationException with a
    /// message for the user; unreadable JSON raises the parser's own exception.
    /// </summary>
    public class BuilderImportReader
    {
        public BuilderImportData Read(string filePath)
        {
            return ReadJson(File.ReadAllText(filePath));
        }

        public BuilderImportData ReadJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new InvalidOperationException("The Builder file is empty.");

            JToken root = JToken.Parse(json);
            // A project file is one object naming at least its project or its levels; anything
            // else (an array, a settings file) is refused before it is read as a project.
            if (!(root is JObject obj) || (obj.GetValue("project", StringComparison.OrdinalIgnoreCase) == null
                                          && obj.GetValue("levels", StringComparison.OrdinalIgnoreCase) == null))
                throw new InvalidOperationException("The file is not a DorleVan Builder project export.");

            // Names are matched without regard to case, so the exporter's camelCase fills the
            // PascalCase members.
            BuilderImportData data = obj.ToObject<BuilderImportData>(JsonSerializer.CreateDefault());
            if (string.IsNullOrWhiteSpace(data.SchemaVersion))
                data.SchemaVersionWarning =
                    "The file names no schema version. It is read as the current Builder format; check the result.";
            return data;
        }
    }
}
