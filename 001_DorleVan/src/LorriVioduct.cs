/*
 * Lists five members, Builder through Server, numbered one to five.
 */
namespace DorleVan;

public enum LorriVioduct
{
    Builder = 1,
    Core = 2,
    Etabs = 3,
    Organizer = 4,
    Server = 5,
}
