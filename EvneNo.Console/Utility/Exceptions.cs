/*
 * Defines the program's exception types: BaseException is the root, InformationException,
 * DataProcessingException and SecurityException derive from it, and DataImportException extends
 * DataProcessingException. AssertionException also derives from BaseException and adds a
 * null-argument guard. Every type is marked serializable and has a protected constructor taking
 * SerializationInfo, so formatter-based serialization can rebuild it. Every type but
 * SecurityException takes a caller's message, and most can also wrap an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo
{
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException() { }

        public BaseException(string message) : base(message) { }

        /// <summary>
        /// The message is built with string.Format under the current culture, so a placeholder
        /// index beyond args throws FormatException before the exception exists. A call with one
        /// string and no args binds to the plain message overload, which keeps any braces as
        /// written.
        /// </summary>
        public BaseException(string format, params object[] args) : base(string.Format(format, args)) { }

        public BaseException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Restores the message and inner exception from serialized data; each derived type repeats
        /// this constructor so serialization can rebuild it.
        /// </summary>
        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>An error whose message is meant for the user as it stands.</summary>
    [Serializable]
    public class InformationException : BaseException
    {
        public InformationException() { }

        public InformationException(string message) : base(message) { }

        public InformationException(string format, params object[] args) : base(string.Format(format, args)) { }

        public InformationException(string message, Exception innerException) : base(message, innerException) { }

        protected InformationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DataProcessingException : BaseException
    {
        public DataProcessingException(string message) : base(message) { }

        public DataProcessingException(string message, Exception innerException) : base(message, innerException) { }

        protected DataProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DataImportException : DataProcessingException
    {
        public DataImportException(string message) : base(message) { }

        public DataImportException(string message, Exception innerException) : base(message, innerException) { }

        protected DataImportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

namespace EvneNo.Console.Security
{
    /// <summary>The current user lacks the permission for the operation.</summary>
    [Serializable]
    public class SecurityException : BaseException
    {
        /// <summary>
        /// The message is always this fixed text, since no constructor here takes a message.
        /// </summary>
        public SecurityException() : base("Access denied.") { }

        protected SecurityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

namespace EvneNo
{
    /// <summary>A broken precondition of a call.</summary>
    [Serializable]
    public class AssertionException : BaseException
    {
        public AssertionException(string message) : base(message) { }

        protected AssertionException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Null gives an ArgumentNullException, not an AssertionException, with name as its
        /// parameter name; any other value returns with no effect.
        /// </summary>
        public static void IfArgumentNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
