/*
 * Abstract, serializable description of one export: title, field-name mappings, column settings
 * with their display order, and data processors. Subclasses fill in hooks for SQL generation and
 * password handling. Exporters read GetOrderedColumnsConfig and IsColumnsConfigValid to decide
 * whether and how to write column headers and tables. GetFileName joins the output name with an
 * exporter's extension.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Export
{
    /// <summary>
    /// Lists the processor types that may appear in the serialized processor lists, so the
    /// data-contract serializer can read them back.
    /// </summary>
    [KnownType(typeof(LocalTimeDataProcessor))]
    [KnownType(typeof(FileOwnerDataProcessor))]
    [KnownType(typeof(NAFieldDataProcessor))]
    [KnownType(typeof(FieldFormatter))]
    [KnownType(typeof(NewLineRemovalProcessor))]
    [DataContract(Namespace = "http://schemas.vendor.example")]
    public abstract class ExportConfig : ExportConfigBase
    {
        private List<int> columnsOrder;
        private List<ExportColumnConfig> columnsConfig;

        protected ExportConfig()
        {
            ColumnsOrder = new List<int>();
            Processors = new List<IDataProcessor>();
            ColumnsConfig = new List<ExportColumnConfig>();
        }

        [DataMember]
        [DebugLog]
        public string Title { get; set; }

        [DataMember]
        public Dictionary<string, string> Mappings { get; set; }

        [DataMember]
        public List<int> ColumnsOrder
        {
            // Created on first read when null, which keeps the list usable even on an instance
            // built without running this constructor, as data-contract deserialization does.
            get { return columnsOrder ?? (columnsOrder = new List<int>()); }
            private set { columnsOrder = value; }
        }

        [DataMember]
        public List<ExportColumnConfig> ColumnsConfig
        {
            get { return columnsConfig ?? (columnsConfig = new List<ExportColumnConfig>()); }
            private set { columnsConfig = value; }
        }

        public bool HasTitle => !StringUtility.IsNullOrEmpty(Title);

        [DataMember]
        public List<IDataProcessor> Processors { get; set; }

        /// <summary>
        /// Returns the mapped name when Mappings has an entry for it, otherwise the name unchanged;
        /// a null Mappings also leaves names unchanged.
        /// </summary>
        public string MapField(string name)
        {
            string newName;
            if (Mappings != null && Mappings.TryGetValue(name, out newName))
            {
                return newName;
            }
            return name;
        }

        /// <summary>
        /// Orders columns by ColumnsOrder. If any index is out of range, the whole order is ignored
        /// and columns come back in stored order. An empty order also gives columns in stored
        /// order.
        /// </summary>
        public List<ExportColumnConfig> GetOrderedColumnsConfig()
        {
            // With three stored columns, order [2, 0] gives the third column and then the first,
            // while [0, 3] is ignored because 3 is out of range.
            if (ColumnsOrder.Count == 0 || ColumnsOrder.Any(index => index >= ColumnsConfig.Count))
            {
                return ColumnsConfig.ToList();
            }

            return ColumnsOrder.Select(index => ColumnsConfig[index]).ToList();
        }

        public bool IsColumnsConfigValid
        {
            // True when there is at least one column config and no more order entries than
            // configs. Three configs with order [2, 0] pass; one config with order [0, 0] fails.
            get { return !ColumnsConfig.IsEmpty() && !(ColumnsConfig.Count < ColumnsOrder.Count); }
        }

        public bool CalculateTotal { get; internal set; }

        public string GetFileName(IExporter exporter)
        {
            if (exporter == null)
            {
                throw new System.ArgumentNullException(nameof(exporter));
            }

            // For example, OutputName "Sales" with the CSV exporter gives "Sales.csv".
            return $"{OutputName}.{exporter.Extension}";
        }

        public abstract Pair<string, string> GenerateSqls();
        public virtual void BeforeExport() {}
        public virtual void Encrypt(string password) {}
        public virtual void Decrypt(string password) {}
    }
}
