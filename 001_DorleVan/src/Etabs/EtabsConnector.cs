using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ETABSv1;

namespace DorleVan;

/// <summary>
/// The add-in's link to ETABS: the running ETABS it was linked to for this session, and the
/// frames the user picked in it.
/// </summary>
public class EtabsConnector
{
    /// <summary>The ETABS program linked in this session; null until a link is made.</summary>
    public static cOAPI GlobalEtabsObject { get; set; }

    public static cSapModel GlobalSapModel => GlobalEtabsObject?.SapModel;

    public static bool IsAvailable() => GlobalSapModel != null;

    private cSapModel _model = GlobalSapModel;

    /// <summary>The beams (level frames) selected in ETABS now.</summary>
    public List<string> GetSelectedBeamNames()
    {
        var names = new List<string>();
        if (_model == null) return names;
        int count = 0;
        int[] types = Array.Empty<int>();
        string[] selected = Array.Empty<string>();
        _model.SelectObj.GetSelected(ref count, ref types, ref selected);
        for (int i = 0; i < count; i++)
        {
            var orientation = eFrameDesignOrientation.Null;
            if (types[i] == 2 && _model.FrameObj.GetDesignOrientation(selected[i], ref orientation) == 0
                && orientation == eFrameDesignOrientation.Beam)
                names.Add(selected[i]);
        }
        return names;
    }

    /// <summary>Clears the pick in ETABS, so the next one starts afresh, and lets go of the model.</summary>
    public void Release()
    {
        _model?.SelectObj.ClearSelection();
        _model = null;
    }
}

/// <summary>A window that shows whether ETABS is linked.</summary>
public interface IEtabsStatusHost
{
    void RefreshEtabsFooterStatus();
}

/// <summary>Links an installed ETABS version: attaches to the running ETABS, or starts that version.</summary>
public class EtabsSapModelAccessor
{
    public const string ProgramId = "CSI.ETABS.API.ETABSObject";

    public void Connect(string version)
    {
        var helper = new CsiAPIv1.Helper();
        cOAPI etabs = helper.GetObject(ProgramId);
        if (etabs == null)
        {
            string path = ETABSInstallationLocator.ExecutablePath(version)
                ?? throw new InvalidOperationException(version + " is not installed on this computer.");
            etabs = helper.CreateObject(path);
            if (etabs == null || etabs.ApplicationStart() != 0)
                throw new InvalidOperationException(version + " could not be started.");
        }
        EtabsConnector.GlobalEtabsObject = etabs;
    }
}

/// <summary>The ETABS versions installed under Program Files\Computers and Structures.</summary>
public static class ETABSInstallationLocator
{
    private static string Root =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Computers and Structures");

    /// <summary>The folder names of the installed versions (e.g. "ETABS 22"), oldest first.</summary>
    public static string[] FindInstalledVersions()
    {
        if (!Directory.Exists(Root)) return Array.Empty<string>();
        return Directory.GetDirectories(Root, "ETABS*")
            .Where(d => File.Exists(Path.Combine(d, "ETABS.exe")))
            .Select(Path.GetFileName)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>The newest installed version, or null without one.</summary>
    public static string FindInstalledVersion() => FindInstalledVersions().LastOrDefault();

    public static string ExecutablePath(string version)
    {
        string path = Path.Combine(Root, version, "ETABS.exe");
        return File.Exists(path) ? path : null;
    }
}
