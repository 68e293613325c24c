/*
 * Three Java-style crypto exceptions built on GeneralSecurityException, each with the same four
 * constructors and the same Message override. A private flag records whether a message or cause
 * was actually supplied. Message returns null when it was not, instead of whatever base.Message
 * would yield. The cause-only constructor takes its message from JThrowable.ToString(cause).
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Security;

namespace RallaLix.Java.Crypto
{
    public class NoSuchPaddingException : GeneralSecurityException
    {
        /// <summary>
        /// Stays false for the parameterless constructor, so Message is null. The other
        /// constructors set it from whether a non-null message or cause was given.
        /// </summary>
        private readonly bool _hasMessage;

        public NoSuchPaddingException() : base((string)null) { }

        public NoSuchPaddingException(string message) : base(message)
        {
            _hasMessage = message != null;
        }

        public NoSuchPaddingException(string message, Exception cause) : base(message, cause)
        {
            _hasMessage = message != null;
        }

        /// <summary>
        /// A null cause gives a null base message and a false flag, so Message stays null.
        /// Otherwise the cause's JThrowable.ToString text becomes the message.
        /// </summary>
        public NoSuchPaddingException(Exception cause)
            : base(cause == null ? null : JThrowable.ToString(cause), cause)
        {
            _hasMessage = cause != null;
        }

        public override string Message => _hasMessage ? base.Message : null;
    }

    public class BadPaddingException : GeneralSecurityException
    {
        private readonly bool _hasMessage;

        public BadPaddingException() : base((string)null) { }

        public BadPaddingException(string message) : base(message)
        {
            _hasMessage = message != null;
        }

        public BadPaddingException(string message, Exception cause) : base(message, cause)
        {
            _hasMessage = message != null;
        }

        public BadPaddingException(Exception cause)
            : base(cause == null ? null : JThrowable.ToString(cause), cause)
        {
            _hasMessage = cause != null;
        }

        public override string Message => _hasMessage ? base.Message : null;
    }

    public class IllegalBlockSizeException : GeneralSecurityException
    {
        private readonly bool _hasMessage;

        public IllegalBlockSizeException() : base((string)null) { }

        public IllegalBlockSizeException(string message) : base(message)
        {
            _hasMessage = message != null;
        }

        public IllegalBlockSizeException(string message, Exception cause) : base(message, cause)
        {
            _hasMessage = message != null;
        }

        public IllegalBlockSizeException(Exception cause)
            : base(cause == null ? null : JThrowable.ToString(cause), cause)
        {
            _hasMessage = cause != null;
        }

        public override string Message => _hasMessage ? base.Message : null;
    }
}
