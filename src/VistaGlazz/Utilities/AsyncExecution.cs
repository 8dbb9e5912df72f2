using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace VistaGlazz.Utilities
{
    /// <summary>
    /// The outcome of a method run by AsyncExecution, handed to its callback.
    /// </summary>
    public class AsyncExecutionState
    {
        internal ExceptionDispatchInfo Error;
    }

    /// <summary>
    /// Runs a method on a worker thread and calls back when it has ended.
    /// </summary>
    public static class AsyncExecution
    {
        /// <summary>
        /// The callback runs on the worker thread, after the method, whether it threw or not.
        /// </summary>
        public static void BeginInvoke(Method method, Method<AsyncExecutionState> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                AsyncExecutionState state = new AsyncExecutionState();
                try
                {
                    method();
                }
                catch (Exception ex)
                {
                    state.Error = ExceptionDispatchInfo.Capture(ex);
                }
                callback(state);
            });
        }

        /// <summary>
        /// Throws what the method threw, if anything.
        /// </summary>
        public static void EndInvoke(AsyncExecutionState state)
        {
            if (state.Error != null)
                state.Error.Throw();
        }
    }
}
