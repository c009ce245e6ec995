/*
 * Carries an export's id, row total and validation errors back to the caller, and decides up front
 * whether an export may start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ExportResult
    {
        public ExportResult() {}

        /// <summary>
        /// Takes the id and the total known at this moment; TotalRows may still be null.
        /// </summary>
        internal ExportResult(ExportProcessor processor)
        {
            if (processor == null) { throw new ArgumentNullException("processor"); }
            Id = processor.Id;
            TotalRows = processor.TotalRows;
        }


        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public long? TotalRows { get; set; }

        [DataMember]
        public List<string> Errors { get; set; }

        public bool HasErrors { get { return !Errors.IsEmpty(); } }

        public string GetErrors()
        {
            return Errors == null ? null : Errors.Join(" \n");
        }


        /// <summary>
        /// Returns null when the export may proceed, or a result holding the destination errors.
        /// With ignoreErrors true, info is not checked and may be null; a null requestParams throws
        /// in both cases.
        /// </summary>
        public static ExportResult Validate(ExportInfo info, ExportRequestParams requestParams, bool ignoreErrors)
        {
            if (!ignoreErrors)
            {
                if (info == null) { throw new ArgumentNullException("info"); }

                var errors = info.GetErrors();
                if (!errors.IsEmpty()) { return new ExportResult {Errors = errors}; }
            }

            if (requestParams == null) { throw new ArgumentNullException("requestParams"); }

            return null;
        }
    }
}
