// Stand-in for the Windows Runtime types of Windows.Foundation (Windows 10) and for the await support that
// System.Runtime.WindowsRuntime adds to them (GetAwaiter, AsTask): only the members DiverField.BLECommunicator uses.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
    }

    /// <summary>An operation of the stand-in radio, run as a task.</summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }

        internal static AsyncOperation<TResult> FromResult(TResult result)
        {
            return new AsyncOperation<TResult>(System.Threading.Tasks.Task.FromResult(result));
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((AsyncOperation<TResult>)source).Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
