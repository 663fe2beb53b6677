/*
 * Finds a running instance of the analysis application and returns its model object along with a
 * result and diagnostic text. ConnectInternal tries three strategies in a fixed order: the typed
 * ETABSv1 helper, then a late-bound helper created from two ProgIDs, then the running-object table
 * through GetActiveObject. Each later strategy runs only while no model has been found. Every step
 * appends to one shared log list, which is joined into the detail text of the returned
 * EtabsOpenResult. Once a model is found, its version, file path and program name are read through
 * dynamic call sites, with a fallback call for version and path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Static, so its only shared state is the resolver-installed flag; everything else lives in locals
/// of one connect call.
/// </summary>
public static class EtabsConnector
{
    /// <summary>
    /// Returns an HRESULT; zero means the ProgID was found in the registry and its class id was
    /// written to pclsid.
    /// </summary>
    [DllImport("ole32.dll", EntryPoint = "CLSIDFromProgID", CharSet = CharSet.Unicode)]
    private static extern int ClsidFromProgId([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

    /// <summary>
    /// Looks up an object registered in the running-object table for a class id; the reserved
    /// pointer must be zero, and the IUnknown marshalling yields a runtime-callable wrapper.
    /// </summary>
    [DllImport("oleaut32.dll", EntryPoint = "GetActiveObject")]
    private static extern int GetActiveObject(ref Guid rclsid, IntPtr pvReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

    /// <summary>
    /// Set from 0 to 1 by the first InstallAssemblyResolver call. It is an int because
    /// Interlocked.Exchange works on int and not on bool.
    /// </summary>
    private static int resolverInstalled;

    /// <summary>
    /// Custom delegate shapes are needed because Func and Action cannot declare ref parameters; the
    /// call sites below are typed with these so writes made by the callee reach the caller's
    /// variables.
    /// </summary>
    internal delegate void RefTextRefNumberCall(CallSite site, object target, ref string text, ref double number);

    internal delegate void RefTextFlagCall(CallSite site, object target, ref string text, bool flag);

    private static void InstallAssemblyResolver(List<string> log)
    {
        // Exchange returns the old value, so only the first caller, even among concurrent ones,
        // sees 0 and attaches the handler. Without this, every connect would add another handler
        // and another log line.
        if (Interlocked.Exchange(ref resolverInstalled, 1) == 0)
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveEtabsAssembly;
            log.Add(StringLookup.Resolve(ConstantTables.ByteTable506.Data50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
    }

    /// <summary>
    /// Runs only when normal probing has failed to find an assembly. Returning null leaves the load
    /// to other handlers or to the usual load failure.
    /// </summary>
    private static System.Reflection.Assembly ResolveEtabsAssembly(object sender, ResolveEventArgs args)
    {
        string requestedName = args.Name;
        var assemblyName = new System.Reflection.AssemblyName(requestedName);
        // Handles exactly one assembly simple name, compared case-insensitively; every other
        // request, or a name that parses to null, is declined at once.
        if (!(assemblyName.Name?.Equals(StringLookup.Resolve(ConstantTables.ByteTable516.Data51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) ?? false))
        {
            return null;
        }

        var installRoot = StringLookup.Resolve(ConstantTables.ByteTable526.Data52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // No install root folder means no candidate to load.
        if (!Directory.Exists(installRoot))
        {
            return null;
        }

        // Subfolders matching a search pattern are tried in descending string order, so of two
        // folders named "X 21" and "X 22" the second is tried first. This is a text comparison, so
        // "X 9" would sort before "X 10".
        var folders = Directory.EnumerateDirectories(installRoot, StringLookup.Resolve(ConstantTables.ByteTable536.Data53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).OrderByDescending(folder => folder);
        foreach (var folder in folders)
        {
            var candidate = Path.Combine(folder, StringLookup.Resolve(ConstantTables.ByteTable546.Data54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            if (File.Exists(candidate))
            {
                try
                {
                    // A file that exists but fails to load is skipped and the next folder is
                    // tried; null is returned only after all folders are exhausted.
                    return System.Reflection.Assembly.LoadFrom(candidate);
                }
                catch
                {
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Public entry point that never throws: any exception escaping ConnectInternal becomes a
    /// failed result whose detail is the exception's full type name, a separator and its message.
    /// </summary>
    public static EtabsOpenResult TryConnect()
    {
        try
        {
            return ConnectInternal().ConnectionResult;
        }
        catch (Exception ex)
        {
            return new EtabsOpenResult(false, null, null, null, StringLookup.Resolve(ConstantTables.ByteTable556.Data55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), ex.GetType().FullName + StringLookup.Resolve(ConstantTables.ByteTable566.Data56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message);
        }
    }

    /// <summary>
    /// Returns the model object with the result so callers can keep using it; IsStrongTyped tells
    /// them whether the model came from the typed ETABSv1 path.
    /// </summary>
    internal static EtabsConnection ConnectInternal()
    {
        var log = new List<string>();
        object sapModel = null;
        // Default source label, replaced by whichever strategy succeeds.
        var source = StringLookup.Resolve(ConstantTables.ByteTable576.Data57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        bool isStrongTyped = false;
        // Must run before TryTypedEtabsStrategy is called. Because that method is marked
        // NoInlining, its ETABSv1 types are bound only when it is compiled at its first call,
        // after the handler exists.
        InstallAssemblyResolver(log);

        log.Add(StringLookup.Resolve(ConstantTables.ByteTable586.Data58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));

        // First attempt: the typed ETABSv1 helper.
        try
        {
            (object? Model, string Source) typed = TryTypedEtabsStrategy(log);
            // A null model means the typed helper ran but found nothing, so the late-bound
            // strategies still get their turn.
            if (typed.Model != null)
            {
                sapModel = typed.Model;
                source = typed.Source;
                isStrongTyped = true;
            }
        }
        catch (Exception ex)
        {
            // Also catches a failure to load the ETABSv1 assembly itself, which surfaces at this
            // call when the typed method cannot be compiled.
            log.Add(StringLookup.Resolve(ConstantTables.ByteTable596.Data59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message);
        }

        if (sapModel == null)
        {
            // Tried in array order; the first ProgID that yields a model ends the loop.
            var progIds = new[] { StringLookup.Resolve(ConstantTables.ByteTable606.Data60, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteTable616.Data61, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) };
            foreach (var progId in progIds)
            {
                log.Add(StringLookup.Resolve(ConstantTables.ByteTable625.Data62, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + progId);
                try
                {
                    // Returns null rather than throwing when the ProgID is not registered, which
                    // is logged and the next ProgID is tried.
                    Type comType = Type.GetTypeFromProgID(progId);
                    if (comType == null)
                    {
                        log.Add(StringLookup.Resolve(ConstantTables.ByteTable634.Data63, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                        continue;
                    }

                    object helper = Activator.CreateInstance(comType);
                    log.Add(StringLookup.Resolve(ConstantTables.ByteTable644.Data64, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    // Calls a one-string-argument method on the helper by name; whatever it
                    // returns is treated as the application object.
                    object application = InvokeMember(helper, StringLookup.Resolve(ConstantTables.ByteTable654.Data65, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteTable664.Data66, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    // Logs the runtime type of the application object and the result of a Marshal
                    // static method, picked by name, applied to it.
                    log.Add(string.Format(StringLookup.Resolve(ConstantTables.ByteTable673.Data67, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), application.GetType().FullName, InvokeStatic(typeof(Marshal), StringLookup.Resolve(ConstantTables.ByteTable683.Data68, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), application)));
                    // Reads a property of the application object. If it reads as null the loop
                    // still breaks, but the null check below then lets the running-object strategy
                    // run.
                    sapModel = GetMember(application, StringLookup.Resolve(ConstantTables.ByteTable693.Bytes01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    source = StringLookup.Resolve(ConstantTables.DataBlock0212.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + progId;
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock0312.Bytes03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    break;
                }
                catch (Exception ex)
                {
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock0412.Bytes04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message);
                }
            }
        }

        if (sapModel == null)
        {
            // Last resort: attach to an object already registered as running instead of creating a
            // helper.
            log.Add(StringLookup.Resolve(ConstantTables.DataBlock0512.Bytes05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            var activeProgIds = new[] { StringLookup.Resolve(ConstantTables.DataBlock0612.Bytes06, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.DataBlock0712.Bytes07, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) };
            foreach (var progId in activeProgIds)
            {
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock0812.Bytes08, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + progId);
                try
                {
                    // Null covers both an unregistered ProgID and no registered running instance;
                    // see GetActiveComObject.
                    var active = GetActiveComObject(progId);
                    if (active == null)
                    {
                        log.Add(StringLookup.Resolve(ConstantTables.DataBlock0912.Bytes09, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                        continue;
                    }

                    // Records the wrapper's type and whether it is a COM object, to help diagnose
                    // what was attached.
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock1012.Bytes10, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + active.GetType().FullName + StringLookup.Resolve(ConstantTables.DataBlock1112.Bytes11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + Marshal.IsComObject(active));

                    sapModel = GetMember(active, StringLookup.Resolve(ConstantTables.DataBlock1212.Bytes12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    source = StringLookup.Resolve(ConstantTables.DataBlock1312.Bytes13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + progId;
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock1412.Bytes14, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    break;
                }
                catch (Exception ex)
                {
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock1512.Bytes15, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message);
                }
            }
        }

        if (sapModel == null)
        {
            // Chooses between two failure summaries: if the log shows that an object was reached,
            // matching lines such as the typed path's "  Typed Helper.GetObject: success", one
            // text is used; otherwise, when nothing was reached at all, the other.
            var summary = log.Any(line => line.Contains("Helper.GetObject: success") || line.Contains("Found | type:"))
                ? StringLookup.Resolve(ConstantTables.DataBlock1712.Bytes17, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : StringLookup.Resolve(ConstantTables.DataBlock1612.Bytes16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // Failure result carries no model, and the whole log joined by a separator becomes its
            // detail text.
            return new EtabsConnection
            {
                ConnectionResult = new EtabsOpenResult(false, null, null, null, summary, string.Join(StringLookup.Resolve(ConstantTables.DataBlock1812.Bytes18, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), log)),
                SapModel = null,
                IsStrongTyped = false,
            };
        }

        log.Add(StringLookup.Resolve(ConstantTables.DataBlock1912.Bytes19, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + source);

        // Query the model details through late binding on the model object.
        var version = StringLookup.Resolve(ConstantTables.DataBlock2012.Bytes20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        var modelPath = StringLookup.Resolve(ConstantTables.DataBlock2112.Bytes21, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        var programName = StringLookup.Resolve(ConstantTables.DataBlock2212.Bytes22, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // Every read below is late-bound on this object, so it works the same whether the model
        // came from the typed or the dynamic path.
        object model = sapModel;
        try
        {
            var versionText = StringLookup.Resolve(ConstantTables.DataBlock2312.Bytes23, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            double versionNumber = 0;
            // Both arguments are passed by reference; the callee writes the version text into
            // versionText, which is why it starts from a preset value.
            InvokeMemberWithRefTextAndNumber(model, StringLookup.Resolve(ConstantTables.DataBlock2412.Bytes24, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), ref versionText, ref versionNumber);
            // Only non-empty text replaces the default; an exception here is swallowed and leaves
            // the default in place.
            if (!string.IsNullOrEmpty(versionText))
            {
                version = versionText;
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock2512.Bytes25, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + versionText);
            }
        }
        catch
        {
        }

        // The fallback runs only when version is still null or empty after the first attempt.
        if (string.IsNullOrEmpty(version))
        {
            try
            {
                object versionResult = InvokeMember(model, StringLookup.Resolve(ConstantTables.DataBlock2612.Bytes26, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                // Passes the call result through a Convert static method chosen by name; if that
                // returns null, the ?? supplies fixed text before the dynamic string conversion.
                string versionValue = ConvertToString(InvokeStatic(typeof(Convert), StringLookup.Resolve(ConstantTables.DataBlock2712.Bytes27, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), versionResult) ?? StringLookup.Resolve(ConstantTables.DataBlock2812.Bytes28, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                // Accepts only a dotted value, so "21.0.0" is kept while "21" is rejected and
                // logged with its value.
                if (!string.IsNullOrEmpty(versionValue) && versionValue.Contains('.'))
                {
                    version = versionValue;
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock2912.Bytes29, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + versionValue);
                }
                else
                {
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock3012.Bytes30, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + versionValue + StringLookup.Resolve(ConstantTables.DataBlock3112.Bytes31, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                }
            }
            catch (Exception ex)
            {
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock3212.Bytes32, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message + StringLookup.Resolve(ConstantTables.DataBlock3312.Bytes33, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            }
        }

        try
        {
            var pathText = StringLookup.Resolve(ConstantTables.DataBlock3412.Bytes34, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // Same by-reference pattern as the version read, with the flag passed by value as
            // true.
            InvokeMemberWithRefTextAndFlag(model, StringLookup.Resolve(ConstantTables.DataBlock3512.Bytes35, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), ref pathText, true);
            if (!string.IsNullOrEmpty(pathText))
            {
                modelPath = pathText;
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock3612.Bytes36, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + pathText);
            }
        }
        catch
        {
        }

        if (string.IsNullOrEmpty(modelPath))
        {
            try
            {
                // The fallback path call passes the same true argument, bound as bool.
                object pathResult = InvokeMember(model, StringLookup.Resolve(ConstantTables.DataBlock3712.Bytes37, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), true);
                string pathValue = ConvertToString(InvokeStatic(typeof(Convert), StringLookup.Resolve(ConstantTables.DataBlock3812.Bytes38, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), pathResult) ?? StringLookup.Resolve(ConstantTables.DataBlock3912.Bytes39, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                if (!string.IsNullOrEmpty(pathValue))
                {
                    modelPath = pathValue;
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock4012.Bytes40, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + pathValue);
                }
                else
                {
                    log.Add(StringLookup.Resolve(ConstantTables.DataBlock4112.Bytes41, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                }
            }
            catch (Exception ex)
            {
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock4212.Bytes42, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message + StringLookup.Resolve(ConstantTables.DataBlock4312.Bytes43, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            }
        }

        // Program name has a single attempt; on failure or empty text the preset programName
        // stays.
        try
        {
            object nameResult = InvokeMember(model, StringLookup.Resolve(ConstantTables.DataBlock4412.Bytes44, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            string nameValue = ConvertToString(InvokeStatic(typeof(Convert), StringLookup.Resolve(ConstantTables.DataBlock4512.Bytes45, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), nameResult) ?? StringLookup.Resolve(ConstantTables.DataBlock4612.Bytes46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            if (!string.IsNullOrEmpty(nameValue))
            {
                programName = nameValue;
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock4712.Bytes47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + nameValue);
            }
            else
            {
                log.Add(StringLookup.Resolve(ConstantTables.DataBlock4812.Bytes48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            }
        }
        catch (Exception ex)
        {
            log.Add(StringLookup.Resolve(ConstantTables.DataBlock4912.Bytes49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message + StringLookup.Resolve(ConstantTables.DataBlock5012.Bytes50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }

        // With version and path both known, the message is a prefix, the file name, a separator
        // and the version. Otherwise it is a different prefix followed by the file name when only
        // the path is known, or by fixed text. For example, a path ending in "tower.edb"
        // contributes just "tower.edb".
        var message = string.IsNullOrEmpty(version) || string.IsNullOrEmpty(modelPath)
            ? StringLookup.Resolve(ConstantTables.DataBlock5312.Bytes53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (!string.IsNullOrEmpty(modelPath) ? StringLookup.Resolve(ConstantTables.DataBlock5511.Bytes55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + Path.GetFileName(modelPath) : StringLookup.Resolve(ConstantTables.DataBlock5412.Bytes54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            : StringLookup.Resolve(ConstantTables.DataBlock5112.Bytes51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + Path.GetFileName(modelPath) + StringLookup.Resolve(ConstantTables.DataBlock5212.Bytes52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + version;

        // Success is reported whenever a model was found, even if details are missing; empty
        // strings become null so callers can test for presence.
        var result = new EtabsOpenResult(true, string.IsNullOrEmpty(version) ? null : version, string.IsNullOrEmpty(modelPath) ? null : modelPath, string.IsNullOrEmpty(programName) ? null : programName, message, string.Join(StringLookup.Resolve(ConstantTables.DataBlock5611.Bytes56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), log));
        return new EtabsConnection
        {
            ConnectionResult = result,
            SapModel = sapModel,
            IsStrongTyped = isStrongTyped,
        };
    }

    /// <summary>
    /// Attaches to a running ETABS instance through the typed ETABSv1 helper
    /// and returns its SapModel together with a description of the source.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static (object? Model, string Source) TryTypedEtabsStrategy(List<string> log)
    {
        // Direct use of the ETABSv1 types here is why this method is kept separate and not
        // inlined.
        var helper = new global::ETABSv1.Helper();
        log.Add("  Typed ETABSv1.Helper (cHelper): created");

        // Returns null rather than throwing when no instance is running.
        var apiObj = ((global::ETABSv1.cHelper)helper).GetObject("CSI.ETABS.API.ETABSObject");
        if (apiObj == null)
        {
            log.Add("  Typed Helper.GetObject returned null (no running ETABS)");
            // The empty source is never used, because the caller only checks Model.
            return (null, "");
        }

        log.Add("  Typed Helper.GetObject: success");

        // A non-null API object can still expose a null model, which is treated as failure.
        global::ETABSv1.cSapModel sapModel = apiObj.SapModel;
        if (sapModel == null)
        {
            log.Add("  Typed SapModel was null");
            return (null, "");
        }

        log.Add("  Typed SapModel: accessible");
        return (sapModel, "Strong ETABSv1 reference");
    }

    /// <summary>
    /// Returns null on any failure, so callers need no exception handling for this lookup.
    /// </summary>
    private static object GetActiveComObject(string progId)
    {
        Guid clsid;
        int hr = ClsidFromProgId(progId, out clsid);
        // Any non-zero HRESULT, not only negative failure codes, is treated as a failure.
        if (hr != 0)
        {
            return null;
        }
        object obj;
        hr = GetActiveObject(ref clsid, IntPtr.Zero, out obj);
        return hr != 0 ? null : obj;
    }

    private static object InvokeMember(object target, string memberName)
    {
        // A new call site is built on every call, so binding is not cached between calls;
        // EtabsConnector is the context for accessibility checks, and for COM objects the runtime
        // binder dispatches by member name.
        var site = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
        }));
        return site.Target(site, target);
    }

    private static object InvokeMember<T>(object target, string memberName, T argument)
    {
        // The argument is bound by its compile-time type T (string or bool at the call sites),
        // while the receiver uses its runtime type.
        var site = CallSite<Func<CallSite, object, T, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
        }));
        return site.Target(site, target, argument);
    }

    private static object InvokeStatic(Type type, string memberName, object argument)
    {
        // IsStaticType marks the first argument as a type to call a static method on, not a Type
        // instance. The argument is bound by its runtime type, so the overload is chosen from the
        // actual value.
        var site = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
        }));
        return site.Target(site, type, argument);
    }

    private static object GetMember(object target, string memberName)
    {
        // Property read with binding resolved at run time.
        var site = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
        }));
        return site.Target(site, target);
    }

    private static string ConvertToString(object value)
    {
        // Implicit conversion to string: null converts to null, while a value with no implicit
        // conversion to string throws RuntimeBinderException, which the callers' catch blocks
        // absorb.
        var site = CallSite<Func<CallSite, object, string>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(string), typeof(EtabsConnector)));
        return site.Target(site, value);
    }

    private static void InvokeMemberWithRefTextAndNumber(object target, string memberName, ref string text, ref double number)
    {
        // ResultDiscarded because any return value is ignored; the IsRef flags make the binder
        // pass both arguments by reference so the callee's writes reach text and number.
        var site = CallSite<RefTextRefNumberCall>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef, null),
        }));
        site.Target(site, target, ref text, ref number);
    }

    private static void InvokeMemberWithRefTextAndFlag(object target, string memberName, ref string text, bool flag)
    {
        // Only the text is by reference; the flag is passed by value as a bool.
        var site = CallSite<RefTextFlagCall>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(EtabsConnector), new[]
        {
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsRef, null),
            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
        }));
        site.Target(site, target, ref text, flag);
    }
}
