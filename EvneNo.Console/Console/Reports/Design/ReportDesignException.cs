using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Design
{
	/// <summary>
	///     A general exception that can occur within the reporting subsystem when designing a report.
	/// </summary>
	[Serializable]
	public class ReportDesignException : InformationException
	{
		/// <summary>
		///     Constructs a new <see cref="ReportDesignException"/> instance.
		/// </summary>
		public ReportDesignException()
		{
		}

		/// <summary>
		///     Constructs a new <see cref="ReportDesignException"/> instance with the given <paramref name="message"/>.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public ReportDesignException(string message) : base(message)
		{
		}

		/// <summary>
		///     Constructs a new <see cref="ReportDesignException"/> instance with the given <paramref name="message"/>
		///     formatted with <paramref name="parameters"/>.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="parameters">The exception message format parameters.</param>
		public ReportDesignException(string message, params object[] parameters) : base(message, parameters)
		{
		}

		/// <summary>
		///     Constructs a new <see cref="ReportDesignException"/> instance with the given
		///     <paramref name="message"/> and inner exception.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="inner">The nested inner exception.</param>
		public ReportDesignException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		///     Constructs a new <see cref="ReportDesignException"/> instance with the specified serialization info and context.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected ReportDesignException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
