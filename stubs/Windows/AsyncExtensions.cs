// Stand-in for the Windows Runtime API on machines without it: its asynchronous
// members return Task / Task<T>, and AsTask() hands the same task back.
using System.Threading.Tasks;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Returns the task of an asynchronous Windows Runtime call.
        /// </summary>
        public static Task AsTask(this Task task)
        {
            return task;
        }

        /// <summary>
        /// Returns the task of an asynchronous Windows Runtime call.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this Task<TResult> task)
        {
            return task;
        }
    }
}
