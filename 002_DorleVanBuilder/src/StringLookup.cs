// Resolves the text of a ConstantTables entry. The code hides its own strings; the key and the
// decoding are not part of the tree, so nothing is decoded here and every entry resolves to an
// empty string.
internal static class StringLookup
{
    internal static string Resolve(byte[] data, byte[] separator, byte[] suffix) => string.Empty;
}
