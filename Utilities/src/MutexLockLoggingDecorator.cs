/*
 * Wraps another IMutexLock and writes system-log lines tagged with thread ID and lock name. It
 * logs before asking for the lock, after the wrapped call returns, and when the guarded code or
 * the lock itself throws, such as a timeout, and then rethrows.
 */
using System;
using System.Threading;

namespace Utilities
{
    public class MutexLockLoggingDecorator : IMutexLock
    {
        private readonly IMutexLock _wrappedLock;

        public string Name
        {
            get { return _wrappedLock.Name; }
        }

        public TimeSpan Timeout
        {
            get { return _wrappedLock.Timeout; }
        }

        public MutexLockLoggingDecorator(IMutexLock wrappedLock)
        {
            _wrappedLock = wrappedLock;
        }

        public void ExecuteCodeUsingLock(Action code)
        {
            var timeout = _wrappedLock.Timeout;
            // Only the Hours, Minutes and Seconds parts are shown, so a 90-second timeout reads 0
            // hour(s) 1 minute(s) 30 second(s) and any days are dropped.
            LogMessage(string.Format("Entering synchronization lock with timeout of {0} hour(s) {1} minute(s) {2} second(s)",
                timeout.Hours, timeout.Minutes, timeout.Seconds));
            try
            {
                _wrappedLock.ExecuteCodeUsingLock(code);
            }
            catch (Exception exception)
            {
                LogMessage("Exited synchronization lock after code threw an exception", exception);
                // A bare throw passes the original exception on with its stack trace intact.
                throw;
            }

            LogMessage("Exited synchronization lock successfully");
        }

        private void LogMessage(string message)
        {
            LogWriter.LogSystem(string.Format("Thread ID: {0}, Lock name: {1}, Message: {2}",
                Thread.CurrentThread.ManagedThreadId, Name, message));
        }

        private void LogMessage(string message, Exception exception)
        {
            LogMessage(message);
            LogWriter.LogSystem("Exception:");
            LogWriter.LogSystem(exception.ToString());
        }
    }
}
