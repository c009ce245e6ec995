/*
 * Formats an exception as its message alone. WriteException writes only the message to the writer
 * given at construction and stores the exception in its own Data dictionary under the key
 * "Exception". Every other write hook of the base formatter is overridden to write nothing, so the
 * description, date, type, source, help link, stack trace and reflected members are left out.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace EvneNo.Console.Logging
{
    public class SimpleExceptionFormatter : ExceptionFormatter
    {
        private readonly TextWriter writer;
        public SimpleExceptionFormatter(TextWriter writer, Exception exception, Guid handlingInstanceId) : base(exception, handlingInstanceId)
        {
            // The writer is required up front because WriteException writes to it without a
            // further check.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.writer = writer;
        }
        protected override void WriteException(Exception exceptionToFormat, Exception outerException)
        {
            if (exceptionToFormat == null)
            {
                throw new ArgumentNullException("exceptionToFormat");    
            }

            this.writer.Write(exceptionToFormat.Message);
            // Any value already stored under "Exception" in the Data dictionary is replaced, and
            // the outer exception argument is not used.
            exceptionToFormat.Data["Exception"] = exceptionToFormat;
        }
        protected override void WriteDescription()
        {
        }
        protected override void WriteDateTime(DateTime utcNow)
        {
        }
        protected override void WriteExceptionType(Type exceptionType)
        {
        }
        protected override void WriteMessage(string message)
        {
        }
        protected override void WriteSource(string source)
        {
        }
        protected override void WriteHelpLink(string helpLink)
        {
        }
        protected override void WriteStackTrace(string stackTrace)
        {
        }
        protected override void WritePropertyInfo(PropertyInfo propertyInfo, object value)
        {
        }
        protected override void WriteFieldInfo(FieldInfo fieldInfo, object value)
        {
        }
        protected override void WriteAdditionalInfo(NameValueCollection additionalInformation)
        {
        }
    }
}
