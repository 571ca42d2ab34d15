using System;
using System.Threading;

namespace Utilities
{
    /// <summary>
    ///     A lock shared by all instances within the current process <see cref="IMutexLock" />.
    ///     <see cref="http://en.wikipedia.org/wiki/Mutual_exclusion" />
    /// </summary>
    public class MutexLock : IMutexLock
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The lock object is static, so every instance shares one lock whatever its name. The name
        /// appears only in the timeout message.
        /// </summary>
        private static readonly object _lockObject = new object();
        private readonly string _name;
        private readonly TimeSpan _timeout;

        /// <summary>
        ///     Name of the lock
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        ///     The timeout which global lock will wait before throwning an exception if current process failed to achieve a lock.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return _timeout; }
        }

        public MutexLock(string name) : this(name, DefaultTimeout)
        {
        }

        public MutexLock(string name, TimeSpan timeout)
        {
            _name = name;
            _timeout = timeout;
        }

        /// <summary>
        ///     Same process and program - synchronized with lock(). Can be slow if the current thread holds the lock for long
        ///     periods of time.
        /// </summary>
        public void ExecuteCodeUsingLock(Action code)
        {
            // Monitor locks are reentrant, so code that runs under this lock on the same thread
            // can enter it again without waiting for the timeout.
            if (!Monitor.TryEnter(_lockObject, _timeout))
            {
                throw new TimeoutException(string.Format(
                    "Failed to acquire lock within given time period.{0}Lock name: {1}", Environment.NewLine, _name));
            }
            try
            {
                // An exception from the code propagates after the lock is released. A timeout
                // throws before the code runs.
                code();
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }
    }
}
