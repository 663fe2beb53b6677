using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>Shared JSON settings for DorleVan server API calls.</summary>
internal static class DorleVanJson
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads. Enums are sent and read as
    /// their names, not numbers.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };
}
