using System;
using System.Runtime.Serialization;

namespace EvneNo
{
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException() { }

        public BaseException(string message) : base(message) { }

        public BaseException(string format, params object[] args) : base(string.Format(format, args)) { }

        public BaseException(string message, Exception innerException) : base(message, innerException) { }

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
