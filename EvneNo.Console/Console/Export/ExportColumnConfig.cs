/*
 * Serializable settings for one export column: its title, alignment, relative width and an
 * optional list of field processors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://schemas.vendor.example")]
    public class ExportColumnConfig
    {
        /// <summary>
        /// The parameterless constructor sets alignment to left; Processors stays null until
        /// assigned.
        /// </summary>
        public ExportColumnConfig()
        {
            Alignment = FieldAlignment.Left;
        }

        public ExportColumnConfig(string title, double width) : this()
        {
            Title = title;
            Width = width;
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public FieldAlignment Alignment { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public List<IFieldDataProcessor> Processors { get; set; }
    }
}
