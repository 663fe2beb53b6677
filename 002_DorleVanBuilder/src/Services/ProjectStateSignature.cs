using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

/// <summary>
/// Stable structural fingerprint of a Builder project configuration.
///
/// <para>The project is serialized to JSON and canonicalized: object keys are
/// ordered ordinally, three top-level properties are skipped, and the elements
/// of order-independent arrays are sorted by their own canonical form. The
/// result is a hex-encoded SHA-256 string.</para>
/// </summary>
public static class ProjectStateSignature
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    // Top-level properties excluded from the signature. Both dates are stamped afresh on every
    // snapshot of the live project, so they never tell an edit.
    private static readonly HashSet<string> TopLevelExcludedProperties = new(StringComparer.Ordinal)
    {
        nameof(DorleVanBuilderProject.CreatedDate),
        nameof(DorleVanBuilderProject.LastModifiedDate),
        nameof(DorleVanBuilderProject.OpenParameterDefinitionIdForEdit),
    };

    // Arrays whose element order does not affect the signature.
    private static readonly HashSet<string> OrderIndependentArrayProperties = new(StringComparer.Ordinal)
    {
        nameof(DorleVanBuilderProject.LoadDefinitions),
        nameof(DorleVanBuilderProject.GroupDefinitions),
        nameof(DorleVanBuilderProject.CombinationCases),
        nameof(DorleVanBuilderProject.LoadGroupAssignments),
        nameof(DorleVanBuilderProject.CombinationCaseTypes),
        nameof(DorleVanBuilderProject.SummaryBarOrientationOverrides),
        nameof(DorleVanBuilderProject.ParameterDefinitions),
        nameof(DorleVanBuilderProject.MaterialDefinitions),
        nameof(DorleVanBuilderProject.BaseFloors),
        nameof(DorleVanBuilderProject.BasementFloors),
        nameof(DorleVanBuilderProject.FirstAboveGradeFloors),
        nameof(DorleVanBuilderProject.TypicalFloors),
        nameof(DorleVanBuilderProject.UniqueFloors),
        nameof(DorleVanBuilderProject.RoofFloors),
    };

    /// <summary>
    /// Equal configurations give the same 64-character uppercase hex string, whatever the key order
    /// or the order of the listed arrays.
    /// </summary>
    public static string ComputeSignature(DorleVanBuilderProject project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var root = JsonSerializer.SerializeToNode(project, JsonOptions);
        var builder = new StringBuilder();
        Canonicalize(root, property: null, depth: 0, builder);
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()));
        return Convert.ToHexString(bytes);
    }

    private static void Canonicalize(JsonNode? node, string? property, int depth, StringBuilder builder)
    {
        if (node is null)
        {
            builder.Append("null");
            return;
        }

        switch (node)
        {
            case JsonObject obj:
                builder.Append('{');
                var first = true;
                // Deterministic, culture-independent key order.
                foreach (var kvp in System.Linq.Enumerable.OrderBy(obj, static p => p.Key, StringComparer.Ordinal))
                {
                    // Depth 0 is the root object only; a nested property with one of these names
                    // is still hashed.
                    if (depth == 0 && TopLevelExcludedProperties.Contains(kvp.Key)) continue;
                    if (!first) builder.Append(',');
                    first = false;
                    // Keys are written as escaped JSON strings, so quotes or colons inside a key
                    // cannot blur the key/value boundary.
                    builder.Append(JsonSerializer.Serialize(kvp.Key)).Append(':');
                    Canonicalize(kvp.Value, kvp.Key, depth + 1, builder);
                }
                builder.Append('}');
                break;

            case JsonArray arr:
                builder.Append('[');
                // Matching is by property name at any depth, so a nested array under one of these
                // names is sorted too. Arrays nested directly in arrays get a null property and
                // keep their order.
                if (property is not null && OrderIndependentArrayProperties.Contains(property))
                {
                    // Sorted by each element's own canonical string.
                    var elementStrings = new List<string>(arr.Count);
                    foreach (var element in arr)
                    {
                        var elementBuilder = new StringBuilder();
                        // Depth advances so that objects inside elements never get the top-level
                        // exclusions.
                        Canonicalize(element, property: null, depth: depth + 1, elementBuilder);
                        elementStrings.Add(elementBuilder.ToString());
                    }
                    // Ordinal sort keeps duplicates, so [x,x,y] and [x,y] hash differently.
                    elementStrings.Sort(StringComparer.Ordinal);
                    for (var i = 0; i < elementStrings.Count; i++)
                    {
                        if (i > 0) builder.Append(',');
                        builder.Append(elementStrings[i]);
                    }
                }
                else
                {
                    for (var i = 0; i < arr.Count; i++)
                    {
                        if (i > 0) builder.Append(',');
                        Canonicalize(arr[i], property: null, depth: depth + 1, builder);
                    }
                }
                builder.Append(']');
                break;

            default:
                // JsonValue leaf (string/number/bool) in its JSON form.
                builder.Append(node.ToJsonString());
                break;
        }
    }
}
