namespace RallaLix
{
    using System;

    /// <summary>
    /// Wraps a <see cref="Exception"/> thrown by an application callback.
    /// </summary>
    public class CallbackException : Exception
    {
        /// <summary>
        /// The callback's own message is repeated in this message, and the callback exception is
        /// kept as InnerException.
        /// </summary>
        public CallbackException(Exception inner)
            : base("Application callback failed: " + inner.Message, inner)
        {
        }
    }
}
