using System;

namespace Utilities
{
    /// <summary>
    ///     A system-wide lock which allows only a single thread <see cref="http://en.wikipedia.org/wiki/Mutual_exclusion" />
    /// </summary>
    public interface IMutexLock
    {
        string Name { get; }
        TimeSpan Timeout { get; }
        /// <summary>
        /// Implementations may throw TimeoutException when the lock cannot be taken in time. The
        /// code is then not run.
        /// </summary>
        void ExecuteCodeUsingLock(Action code);
    }
}
