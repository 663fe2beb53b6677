/*
 * Gives failure messages their context: which numbered step was running and which external call
 * was in progress when an exception arose. ExecutionStep is a closed set of static steps, each
 * with an Id and Title resolved once from constant tables through StringLookup.Resolve.
 * StepTracker holds the current step in Gate and, under it, the call name and object name in
 * progress. Callers run BeginStep first, then SetCall around each call. On failure,
 * StepTracker.FormatError joins the step, the call label and the result of DescribeException into
 * one string.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// The constructor is private, so the static Step fields are the only instances; code compares or
/// prints these shared objects rather than creating new ones.
/// </summary>
public sealed class ExecutionStep
{
    private ExecutionStep(int order, string id, string title)
    {
        Order = order;
        Id = id;
        Title = title;
    }

    /// <summary>
    /// FormatError prints only Id and Title; Order is carried along but not read by any code in
    /// this file.
    /// </summary>
    public int Order { get; }
    public string Id { get; }
    public string Title { get; }

    /// <summary>
    /// Every Id and Title is resolved while the type initializes, so a throw from
    /// StringLookup.Resolve would surface as a TypeInitializationException on first use of any
    /// step.
    /// </summary>
    public static readonly ExecutionStep Step10 = new(10, StringLookup.Resolve(ConstantTables.ByteBlock2911.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock3011.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step20 = new(20, StringLookup.Resolve(ConstantTables.ByteBlock3111.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock3211.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step30 = new(30, StringLookup.Resolve(ConstantTables.ByteBlock3311.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock3411.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step40 = new(40, StringLookup.Resolve(ConstantTables.ByteBlock3511.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock3611.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step60 = new(60, StringLookup.Resolve(ConstantTables.ByteBlock3711.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock3811.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step70 = new(70, StringLookup.Resolve(ConstantTables.ByteBlock3911.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock4011.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    /// <summary>
    /// The Order values are not evenly spaced: 75 sits between 70 and 80, and 105 between 100 and
    /// 110.
    /// </summary>
    public static readonly ExecutionStep Step75 = new(75, StringLookup.Resolve(ConstantTables.ByteBlock4111.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock4211.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step80 = new(80, StringLookup.Resolve(ConstantTables.ByteBlock4311.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock4411.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step90 = new(90, StringLookup.Resolve(ConstantTables.ByteBlock4511.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock4611.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step100 = new(100, StringLookup.Resolve(ConstantTables.ByteBlock4711.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock4811.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step105 = new(105, StringLookup.Resolve(ConstantTables.ByteBlock4911.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock5011.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    public static readonly ExecutionStep Step110 = new(110, StringLookup.Resolve(ConstantTables.ByteBlock5111.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringLookup.Resolve(ConstantTables.ByteBlock5211.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
}

/// <summary>
/// Mutable per-operation state with plain setters; one tracker should follow one sequence of steps.
/// </summary>
public sealed class StepTracker
{
    /// <summary>
    /// Null until the first BeginStep, and while it stays null FormatError leaves out both the step
    /// and the call label.
    /// </summary>
    public ExecutionStep? Gate { get; private set; }
    public string? ApiCall { get; private set; }
    public string? ObjectName { get; private set; }

    /// <summary>
    /// Clearing the call here keeps a label left over from the previous step from being reported
    /// under the new one.
    /// </summary>
    public void BeginStep(ExecutionStep phase)
    {
        Gate = phase;
        ApiCall = null;
        ObjectName = null;
    }

    /// <summary>
    /// Replaces any earlier call; a null or empty objectName makes CallLabel fall back to the bare
    /// call name.
    /// </summary>
    public void SetCall(string apiCall, string? objectName)
    {
        ApiCall = apiCall;
        ObjectName = objectName;
    }

    /// <summary>
    /// Drops only the call and keeps Gate, so a later failure in the same step still names the
    /// step.
    /// </summary>
    public void ClearCall()
    {
        ApiCall = null;
        ObjectName = null;
    }

    /// <summary>
    /// Example: after SetCall("X", null) the label is "X"; with a non-empty object name, that name
    /// is placed between two resolved text pieces after the call name.
    /// </summary>
    public string? CallLabel => ApiCall is null
        ? null
        : string.IsNullOrEmpty(ObjectName)
            ? ApiCall
            : ApiCall + StringLookup.Resolve(ConstantTables.ByteBlock5311.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ObjectName + StringLookup.Resolve(ConstantTables.ByteBlock5411.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

    /// <summary>Gate (id + title) → optional ApiCall → cause.</summary>
    public static string FormatError(StepTracker? operation, Exception exception)
    {
        // Every message starts with the same resolved prefix, whether or not a tracker was
        // supplied.
        var builder = new StringBuilder(StringLookup.Resolve(ConstantTables.ByteBlock5511.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // A null tracker or a tracker with no step yet yields a message of just the prefix and the
        // cause.
        var gate = operation?.Gate;
        if (gate is not null)
        {
            builder.Append(StringLookup.Resolve(ConstantTables.ByteBlock5611.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Append(gate.Id).Append(StringLookup.Resolve(ConstantTables.ByteBlock5711.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Append(gate.Title).Append(')');
            // Checked only inside the Gate branch, so a call recorded before any BeginStep never
            // appears in the message.
            if (operation!.CallLabel is { } call)
            {
                builder.Append(StringLookup.Resolve(ConstantTables.ByteBlock5810.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Append(call);
            }
        }

        // The exception description always comes last, after a resolved separator.
        return builder.Append(StringLookup.Resolve(ConstantTables.ByteBlock5910.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Append(DescribeException(exception)).ToString();
    }

    /// <summary>
    /// A COMException also gets its HResult, formatted with a resolved format string, so COM
    /// failures that share a message stay distinguishable; any other exception gets its type name
    /// and message only.
    /// </summary>
    public static string DescribeException(Exception exception) => exception is COMException com
        ? com.GetType().Name
          + StringLookup.Resolve(ConstantTables.ByteBlock6110.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
          + com.HResult.ToString(StringLookup.Resolve(ConstantTables.ByteBlock629.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
          + StringLookup.Resolve(ConstantTables.ByteBlock639.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
          + com.Message
        : exception.GetType().Name + StringLookup.Resolve(ConstantTables.ByteBlock6010.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + exception.Message;
}
