/*
 * Maps keys to names no longer than MaxLength characters and keeps the truncated names unique.
 * Callers register entries with AddEntry. ResolveCollisions, run explicitly or on the first
 * GetShortName, then freezes the registry and computes every short name, and any later AddEntry
 * throws. Collisions and HadCollisions report the entries whose short name differs from plain
 * truncation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DorleVan.Builder.Services.EtabsDirect;

internal sealed class ShortNameRegistry
{
    internal const int MaxLength = 60;

    /// <summary>
    /// Set once by ResolveCollisions and never cleared. It switches the registry from accepting
    /// entries to answering lookups.
    /// </summary>
    private bool _resolved;
    private readonly Dictionary<string, string> _entries = new Dictionary<string, string>(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _shortNames = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// Empty keys are ignored, a repeated key keeps its first name, and a null name is stored as a
    /// resolved default.
    /// </summary>
    internal void AddEntry(string key, string name)
    {
        if (_resolved)
            throw new InvalidOperationException(StringLookup.Resolve(ConstantTables.ByteBlock0910.Bytes09, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (string.IsNullOrEmpty(key))
            return;
        _entries.TryAdd(key, name ?? StringLookup.Resolve(ConstantTables.ByteBlock1010.Bytes10, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    internal void ResolveCollisions()
    {
        if (_resolved)
            return;
        // Set before computing so that repeat calls return at once.
        _resolved = true;

        // Duplicates are found on truncated names with ordinal comparison, so names that differ only by
        // case are not collisions.
        var duplicatedNames = _entries
            .GroupBy(kv => Truncate(kv.Value), StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToHashSet(StringComparer.Ordinal);

        // Entries whose truncated name is shared get a hash-suffixed name and the rest keep the
        // truncated name. For example, two 65-character names with the same first 60 characters
        // both take the collision form.
        foreach (var (key, name) in _entries)
            _shortNames[key] = duplicatedNames.Contains(Truncate(name)) ? BuildCollisionName(name, key) : Truncate(name);
    }

    /// <summary>
    /// Resolves lazily, which also locks AddEntry. An unknown key returns the fallback truncated to
    /// MaxLength, and that value is not checked against the other names.
    /// </summary>
    internal string GetShortName(string key, string fallback = "")
    {
        if (!_resolved)
            ResolveCollisions();
        if (!_shortNames.TryGetValue(key, out var shortName))
            return Truncate(fallback);
        return shortName;
    }

    /// <summary>
    /// False before resolution, even if the registered names would collide.
    /// </summary>
    internal bool HadCollisions
        => _resolved && _shortNames.Any(kv => !string.Equals(kv.Value, Truncate(_entries[kv.Key]), StringComparison.Ordinal));

    internal IEnumerable<(string Key, string Name, string ShortName)> Collisions
    {
        get
        {
            if (_resolved)
            {
                return _shortNames
                    .Where(kv => !string.Equals(kv.Value, Truncate(_entries[kv.Key]), StringComparison.Ordinal))
                    .Select(kv => (kv.Key, _entries[kv.Key], kv.Value));
            }
            return Array.Empty<(string, string, string)>();
        }
    }

    /// <summary>
    /// Hashes the key rather than the name, so two entries with the same name still get different
    /// suffixes. The name is cut to leave room for the suffix: with a 10-character suffix, a
    /// 70-character name keeps 50 characters and the result is 60 long. Math.Max keeps the cut at
    /// zero if the suffix alone is longer than MaxLength.
    /// </summary>
    private static string BuildCollisionName(string name, string key)
    {
        string suffix = StringLookup.Resolve(ConstantTables.ByteBlock1110.Bytes11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ShortHash(key);
        int available = MaxLength - suffix.Length;
        return (name.Length > available ? name.Substring(0, Math.Max(0, available)) : name) + suffix;
    }

    private static string Truncate(string name)
    {
        if (name.Length > MaxLength)
            return name.Substring(0, MaxLength);
        return name;
    }

    /// <summary>
    /// Formats the first four bytes of the SHA-256 digest of the key's UTF-8 bytes with a resolved
    /// format string and joins them.
    /// </summary>
    private static string ShortHash(string value)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        var builder = new StringBuilder(8);
        for (int i = 0; i < 4; i++)
            builder.Append(hash[i].ToString(StringLookup.Resolve(ConstantTables.ByteBlock1210.Bytes12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));
        return builder.ToString();
    }
}
