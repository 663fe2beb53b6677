/*
 * Creates one App instance and exposes it through a public static field.
 */
using System.Windows;
using DorleVan;

namespace DorleVan
{
    public static class WinRun
    {
        public static App app = new App();
    }
}
