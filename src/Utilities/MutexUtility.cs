using System;
using System.Threading;

namespace CloudConnector.Utilities
{
    /// <summary>
    /// Provide helpers when using mutexs.
    /// </summary>
    public static class MutexUtility
    {
        /// <summary>
        /// Releases Mutexs even if an exception occurs.
        /// The actionToExecute must return true if success and false otherwise.
        /// </summary>
        public static bool ExecuteInAMutex(Func<bool> actionToExecute, TimeSpan timeout)
        {
            try
            {
                const string MutexName = "QuataRenCloudInitialize";
                // The name is machine-wide, so every process opening this name shares one lock.
                // WaitOne takes the lock when it is free.
                using (var mutex = new Mutex(initiallyOwned: false, name: MutexName))
                {
                    // On timeout the action never runs and false is returned, the same value as an
                    // action that fails.
                    if (mutex.WaitOne(timeout) == false)
                    {
                        // Failed to gather the mutex.
                        return false;
                    }
                    // The action runs while the lock is held, so it must not wait on another
                    // holder of the same name.
                    try
                    {
                        return actionToExecute.Invoke();
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, from the wait or the action, is logged and reported as false
                // instead of being thrown.
                EDTracing.TraceError("Error while executing code in mutex. Exception: {0}", e);
                return false;
            }
        }
    }
}
