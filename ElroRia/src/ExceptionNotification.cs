using System;

namespace ElroRia
{
    /// <summary>
    /// An exception caught by the manager, raised through <see cref="DevComManagerCore.ExceptionNotification"/>.
    /// </summary>
    public class ExceptionNotification
    {
        public ExceptionNotification(Exception ex, string context)
        {
            Exception = ex;
            Context = context;
        }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Where it happened, e.g. "Event invocation - ReceiveMessage".
        /// </summary>
        public string Context { get; private set; }
    }
}
