/*
 * Holds the export format, output name and PDF password shared by export settings, and lets one
 * configuration overwrite another's values.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Console.Security;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ExportConfigBase
    {
        [DataMember]
        [DebugLog]
        public OutputFormat Format { get; set; }

        [DataMember]
        [DebugLog]
        public string OutputName { get; set; }

        [DataMember]
        public string PdfPassword { get; set; }

        /// <summary>
        /// Copies all three values from config, nulls included, so this object ends up matching
        /// config; a null config throws.
        /// </summary>
        public void Apply(ExportConfigBase config)
        {
            if (config == null) { throw new ArgumentNullException("config"); }

            Format = config.Format;
            OutputName = config.OutputName;
            PdfPassword = config.PdfPassword;
        }
    }
}
