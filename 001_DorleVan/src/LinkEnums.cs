/*
 * Pairing modes start at one, so a default zero names neither mode.
 */
namespace DorleVan;

public enum InternalLinksPairingMode
{
    Mirror = 1,
    Nearest = 2,
}

public enum LinkDirection
{
    Vertical = 0,
    Horizontal = 1,
}
