using System;
using System.Linq;
using Lextm.SharpSnmpLib.Mib;

namespace EvneNo.Console.Workflow
{
    /// <summary>Reads the OIDs of trap variables: numeric ones directly, textual ones through a loaded MIB.</summary>
    public static class SnmpHelper
    {
        /// <summary>The loaded MIB registry, set by a host that loads MIB modules; null when there is none.</summary>
        public static ObjectRegistryBase Mib { get; set; }

        /// <summary>Parses a dotted numeric OID ("1.3.6.1.4.1.9", a leading dot allowed).</summary>
        public static bool TryConvert(string oid, out uint[] ids)
        {
            ids = null;
            if (StringUtility.IsNullOrWhiteSpace(oid)) { return false; }

            var parts = oid.Trim().TrimStart('.').Split('.');
            var result = new uint[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                if (!uint.TryParse(parts[i], System.Globalization.NumberStyles.None, null, out result[i])) { return false; }
            }

            ids = result;
            return true;
        }
    }
}
