// Stand-in for the Datadog APM tracer (not served here; no agent runs): in-process spans, handed to ApmCaptureService when a trace ends.
using System.Diagnostics;
using System.Security.Cryptography;
using Datadog.Trace.Agent;

namespace Datadog.Trace
{
    /// <summary>
    /// Spans carry no service name, environment or sampling priority here, which the library's
    /// tracer fills in from its settings.
    /// </summary>
    public class Tracer
    {
        private readonly AsyncLocal<Scope> _active = new();

        public static Tracer Instance { get; } = new();

        /// <summary>Starts a span, child of the active one, and makes it active until the scope is disposed.</summary>
        public Scope StartActive(string operationName)
        {
            var parent = _active.Value;
            var scope = new Scope(new Span(operationName, parent?.Span), () => _active.Value = parent);
            _active.Value = scope;
            return scope;
        }
    }

    public class Scope : IDisposable
    {
        private readonly Action _close;

        internal Scope(Span span, Action close)
        {
            Span = span;
            _close = close;
        }

        public Span Span { get; }

        public void Dispose()
        {
            Span.Finish();
            _close();
        }
    }

    public class Span
    {
        private readonly List<Span> _trace;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private int _finished;

        internal Span(string operationName, Span parent)
        {
            OperationName = operationName;
            SpanId = NewId();
            ParentId = parent?.SpanId;
            TraceId = parent?.TraceId ?? NewId();
            _trace = parent?._trace ?? new List<Span>();
            lock (_trace)
            {
                _trace.Add(this);
            }
        }

        public ulong TraceId { get; }
        public ulong SpanId { get; }
        public ulong? ParentId { get; }
        public string OperationName { get; set; }
        public string ResourceName { get; set; }
        public bool Error { get; set; }
        public DateTimeOffset StartTime { get; } = DateTimeOffset.UtcNow;
        public TimeSpan Duration { get; private set; }
        public Dictionary<string, string> Tags { get; } = new();

        public void SetException(Exception exception)
        {
            Error = true;
            Tags["error.msg"] = exception.Message;
            Tags["error.type"] = exception.GetType().ToString();
            Tags["error.stack"] = exception.ToString();
        }

        /// <summary>Ends the span once; when every span of its trace has ended, the trace is captured.</summary>
        public void Finish()
        {
            if (Interlocked.Exchange(ref _finished, 1) == 1)
            {
                return;
            }

            Duration = _watch.Elapsed;
            Span[] trace;
            lock (_trace)
            {
                trace = _trace.All(s => s._finished == 1) ? _trace.ToArray() : null;
            }
            if (trace != null)
            {
                ApmCaptureService.CaptureTrace?.Invoke(new ArraySegment<Span>(trace));
            }
        }

        private static ulong NewId() => BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) >> 1;
    }
}

namespace Datadog.Trace.Agent
{
    public class SpanLogEntry
    {
        public DateTimeOffset StartTime { get; set; }
        public string OperationName { get; set; }
        public TimeSpan Duration { get; set; }
        public string ResourceName { get; set; }
        public List<SpanLogEntry> Children { get; set; } = new();
    }

    public static class ApmCaptureService
    {
        public static Serilog.ILogger Logger { get; set; }

        /// <summary>By default turns each root span of the trace into a <see cref="SpanLogEntry" /> tree for CaptureLogEntry.</summary>
        public static Action<ArraySegment<Span>> CaptureTrace { get; set; } = trace =>
        {
            foreach (var root in trace.Where(s => trace.All(p => p.SpanId != s.ParentId)))
            {
                CaptureLogEntry?.Invoke(ToEntry(root, trace));
            }
        };

        public static Action<SpanLogEntry> CaptureLogEntry { get; set; } = e => Logger?.Information("{@Trace} captured", e);

        private static SpanLogEntry ToEntry(Span span, ArraySegment<Span> trace) => new()
        {
            StartTime = span.StartTime,
            OperationName = span.OperationName,
            Duration = span.Duration,
            ResourceName = span.ResourceName,
            Children = trace.Where(s => s.ParentId == span.SpanId).Select(s => ToEntry(s, trace)).ToList()
        };
    }
}

namespace Datadog.Trace.ClrProfiler
{
    public static class Instrumentation
    {
        /// <summary>No CLR profiler is ever attached to this stand-in.</summary>
        public static bool ProfilerAttached => false;
    }
}
