/*
 * Serves bridge requests over a named pipe limited to the current user. A background loop accepts
 * connections and hands each one to a fire-and-forget handler, which reads one UTF-8 line, builds
 * a response and writes one JSON line back. Each connection runs under a deadline linked to the
 * shutdown token, so Stop cancels pending accepts and in-flight connections. The view-model work
 * runs through the Dispatcher, and its result passes through BuilderBridgeEnvelopeService before
 * it is written.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Services.BuilderBridge;


public sealed class BuilderBridgePipeServer : IDisposable
{
    private const string PipeName = "DorleVan.BuilderBridge";

    private readonly BuilderViewModel _bvm;
    private readonly Dispatcher _dispatcher;

    private CancellationTokenSource? _cts;
    private bool _disposed;

    public BuilderBridgePipeServer(BuilderViewModel bvm, Dispatcher dispatcher)
    {
        _bvm = bvm;
        _dispatcher = dispatcher;
    }

    public void Start()
    {
        // A non-null _cts means a loop is already running, so repeated Start calls do not spawn a
        // second listener.
        if (_cts != null) return;
        _cts = new CancellationTokenSource();
        _ = Task.Run(() => ListenLoopAsync(_cts.Token));
    }

    public void Stop()
    {
        // Cancel runs before Dispose so the pending accept and the linked connection tokens see
        // cancellation. Clearing _cts lets Start run again.
        if (_cts == null) return;
        try { _cts.Cancel(); } catch { }
        _cts.Dispose();
        _cts = null;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Stop();
    }

    private async Task ListenLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // A new server instance is created for every accept. MaxAllowedServerInstances lets it
            // coexist with instances still serving earlier connections, and CurrentUserOnly
            // refuses clients running as another user.
            var pipe = new NamedPipeServerStream(
                PipeName,
                PipeDirection.InOut,
                maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
                transmissionMode: PipeTransmissionMode.Byte,
                options: PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

            try
            {
                await pipe.WaitForConnectionAsync(ct);
            }
            catch (OperationCanceledException)
            {
                pipe.Dispose();
                break;
            }
            catch (Exception)
            {
                // Any accept failure other than cancellation discards this instance and loops to
                // create a new one, so listening continues.
                pipe.Dispose();
                continue;
            }
            // Fire-and-forget the per-connection handler so a caller that
            // connects but stalls cannot block the accept loop.
#pragma warning disable CS4014
            _ = HandleConnectionAsync(pipe, ct);
#pragma warning restore CS4014
        }
    }

    private async Task HandleConnectionAsync(NamedPipeServerStream pipe, CancellationToken ct)
    {
        // Nothing awaits this task, so every exception is swallowed here. The returned outcome is
        // not used.
        try
        {
            await ServeConnectionAsync(
                pipe,
                BuildResponseAsync,
                BridgeTimeoutBudget.BuilderServeDeadline,
                ct);
        }
        catch (OperationCanceledException) { }
        catch (ObjectDisposedException) { }
        catch (IOException) { }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Serves a single connection under a wall-clock deadline. The work is
    /// raced against a long-lived timer task, the outcome is decided while
    /// the work is still live, and cancellation plus disposal of the
    /// deadline source are deferred to a continuation on the work.
    /// </summary>
    internal static async Task<BridgeConnectionOutcome> ServeConnectionAsync(
        Stream stream,
        Func<string, CancellationToken, Task<BuilderBridgeResponse>> buildResponse,
        TimeSpan budget,
        CancellationToken shutdown)
    {
        // Shutdown-linked so Stop() cancels the timer + reader. Disposed by
        // the continuation below once the work completes.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(shutdown);
        // CancelAfter starts the budget clock now, so the budget covers the read, the build and
        // the write together.
        cts.CancelAfter(budget);

        Task work = ServeUnderDeadlineAsync(stream, buildResponse, cts.Token);
        // Long-lived timer so cancellation can never race the outcome decision.
        Task timer = Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
        // The timer can only finish by being cancelled, so if it wins, the deadline or shutdown
        // fired before the work completed.
        Task winner = await Task.WhenAny(work, timer).ConfigureAwait(false);
        work.ContinueWith(t =>
        {
            // Observe whatever the abandoned/finished work ends with so
            // WhenAny's loser never surfaces as UnobservedTaskException.
            _ = t.Exception;
            try { cts.Cancel(); } catch { }
            cts.Dispose();
        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);

        // A winning work task may still have ended in cancellation, and awaiting it rethrows.
        // Other exceptions from the work propagate, and so does a cancellation that happened
        // during shutdown.
        if (ReferenceEquals(winner, work))
        {
            try
            {
                await work.ConfigureAwait(false);
                return BridgeConnectionOutcome.Responded;
            }
            catch (OperationCanceledException) when (!shutdown.IsCancellationRequested)
            {
                // Cancelled by its own dedicated token => genuine budget breach.
            }
        }
        else
        {
            // When the timer wins, shutdown surfaces as OperationCanceledException. Otherwise the
            // budget ran out and the still-running work is left for the continuation to clean up.
            shutdown.ThrowIfCancellationRequested();
        }
        return BridgeConnectionOutcome.DeadlineExceeded;
    }

    private static async Task ServeUnderDeadlineAsync(
        Stream stream,
        Func<string, CancellationToken, Task<BuilderBridgeResponse>> buildResponse,
        CancellationToken deadline)
    {
        var enc = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        string? line;
        string? readError = null;
        // leaveOpen keeps the pipe usable for the reply after the reader is disposed. Only the
        // first line is read.
        using (var reader = new StreamReader(stream, enc, detectEncodingFromByteOrderMarks: false, bufferSize: 4096, leaveOpen: true))
        {
            try
            {
                line = await reader.ReadLineAsync(deadline);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Read errors other than cancellation become an error response with an empty
                // RequestId, so the client still gets a reply.
                readError = ex.Message;
                line = null;
            }
        }

        BuilderBridgeResponse response;
        if (readError != null)
        {
            response = ErrorResponse(string.Empty, "Failed to read request: " + readError);
        }
        else if (string.IsNullOrWhiteSpace(line))
        {
            response = ErrorResponse(string.Empty, "Empty bridge request.");
        }
        else
        {
            response = await buildResponse(line, deadline);
        }

        // This is checked before serializing so that a response finished after the deadline is
        // never written.
        deadline.ThrowIfCancellationRequested();

        string json = JsonSerializer.Serialize(response, _bridgeOpts);
        var writer = new StreamWriter(stream, enc, bufferSize: 4096, leaveOpen: true)
        {
            AutoFlush = false,
        };
        await using (writer)
        {
            await writer.WriteLineAsync(json.AsMemory(), deadline);
            await writer.FlushAsync(deadline);
        }
    }

    /// <summary>
    /// Connection outcome for the deadline-guarded connection loop.
    /// </summary>
    internal enum BridgeConnectionOutcome
    {
        /// <summary>Response was written before the deadline.</summary>
        Responded,

        /// <summary>Budget elapsed before the response was written.</summary>
        DeadlineExceeded,
    }

    private async Task<BuilderBridgeResponse> BuildResponseAsync(string line, CancellationToken ct)
    {
        BuilderBridgeRequest? request;
        try
        {
            request = JsonSerializer.Deserialize<BuilderBridgeRequest>(line, _bridgeOpts);
        }
        catch (JsonException jsonEx)
        {
            return ErrorResponse(string.Empty, "Invalid bridge request JSON: " + jsonEx.Message);
        }

        if (request == null)
            return ErrorResponse(string.Empty, "Invalid bridge request JSON: deserialization returned null.");

        // HandleRequest reads the view model, so it runs on the Dispatcher's thread. ct can cancel
        // the call while it is still queued.
        var response = await _dispatcher.InvokeAsync(
            () => BuilderBridgeRequestHandler.HandleRequest(request, _bvm),
            DispatcherPriority.Normal,
            ct);

        // Failed responses come back from SecureAsync unchanged. Successful ones either gain hash
        // and grant material or are replaced by a fail-closed response.
        return await BuilderBridgeEnvelopeService.SecureAsync(response);
    }

    private static BuilderBridgeResponse ErrorResponse(string requestId, string error) =>
        new BuilderBridgeResponse
        {
            RequestId = requestId,
            Success = false,
            Errors = new System.Collections.Generic.List<string> { error },
        };

    /// <summary>
    /// Request parsing and response writing share these options, so both use camelCase names.
    /// WriteIndented false keeps each message on a single line, as the line-based framing needs.
    /// </summary>
    private static readonly JsonSerializerOptions _bridgeOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
    };
}
