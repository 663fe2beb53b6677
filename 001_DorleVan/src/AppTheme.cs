/*
 * Names three color themes, Light, Dark and DarkGray, numbered from zero.
 */
namespace DorleVan;

public enum AppTheme
{
    Light = 0,
    Dark = 1,
    DarkGray = 2,
}
