// Stand-in for the Windows Runtime async, event and metadata types: Windows.Foundation,
// System.WindowsRuntimeSystemExtensions and System.Runtime.InteropServices.WindowsRuntime,
// built over System.Threading.Tasks and plain delegates.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncInfo
    {
        /// <summary>
        /// Only a task is exposed here; the Windows interface also carries Id, Status, ErrorCode,
        /// Cancel and Close.
        /// </summary>
        Task AsTaskCore();
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        Task<TResult> Task { get; }
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IStringable
    {
        string ToString();
    }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        readonly Task _task;
        public TaskAsyncAction(Task task) { _task = task; }
        public Task AsTaskCore() { return _task; }
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public TaskAsyncOperation(Task<TResult> task) { Task = task; }
        public Task<TResult> Task { get; }
        public Task AsTaskCore() { return Task; }
    }
}

namespace Windows.Foundation.Metadata
{
    public enum MarshalingType { None = 1, Agile = 2, Standard = 3, InvalidMarshaling = 0 }
    public enum ThreadingModel { STA = 1, MTA = 2, Both = 3, InvalidThreading = 0 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class VersionAttribute : Attribute { public VersionAttribute(uint version) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version) { }
        public ActivatableAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MarshalingBehaviorAttribute : Attribute { public MarshalingBehaviorAttribute(MarshalingType behavior) { } }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class GuidAttribute : Attribute { public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { } }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : Attribute { public ExclusiveToAttribute(Type typeName) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ThreadingAttribute : Attribute { public ThreadingAttribute(ThreadingModel model) { } }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new TaskAsyncOperation<TResult>(source);
        }

        public static IAsyncAction AsAsyncAction(this Task source)
        {
            return new TaskAsyncAction(source);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            // WaitAsync only stops waiting when the token fires and leaves the operation running;
            // the Windows AsTask with a token also asks the operation itself to cancel.
            return source.Task.WaitAsync(cancellationToken);
        }

        public static Task AsTask(this IAsyncAction source)
        {
            return source.AsTaskCore();
        }

        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            // As with operations, cancelling only abandons the wait and the action keeps running.
            return source.AsTaskCore().WaitAsync(cancellationToken);
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.Task.GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTaskCore().GetAwaiter();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class ReadOnlyArrayAttribute : Attribute { }

    public struct EventRegistrationToken
    {
        internal long Value;
    }

    /// <summary>Keeps the handlers of one event, each under the token it was added with.</summary>
    public sealed class EventRegistrationTokenTable<T> where T : class
    {
        readonly object _lock = new object();
        readonly System.Collections.Generic.List<(long token, T handler)> _handlers = new System.Collections.Generic.List<(long, T)>();
        long _next;

        public T InvocationList
        {
            get
            {
                lock (_lock)
                {
                    Delegate all = null;
                    foreach (var h in _handlers) all = Delegate.Combine(all, h.handler as Delegate);
                    return all as T;
                }
            }
        }

        public EventRegistrationToken AddEventHandler(T handler)
        {
            lock (_lock)
            {
                var token = new EventRegistrationToken { Value = ++_next };
                if (handler != null) _handlers.Add((token.Value, handler));
                return token;
            }
        }

        public void RemoveEventHandler(T handler)
        {
            lock (_lock)
            {
                int i = _handlers.FindLastIndex(h => Equals(h.handler, handler));
                if (i >= 0) _handlers.RemoveAt(i);
            }
        }

        public void RemoveEventHandler(EventRegistrationToken token)
        {
            lock (_lock) { _handlers.RemoveAll(h => h.token == token.Value); }
        }

        public static EventRegistrationTokenTable<T> GetOrCreateEventRegistrationTokenTable(ref EventRegistrationTokenTable<T> refEventTable)
        {
            if (refEventTable == null) Interlocked.CompareExchange(ref refEventTable, new EventRegistrationTokenTable<T>(), null);
            return refEventTable;
        }
    }
}
