/*
 * Export configuration driven by user-supplied SQL text, which can be encrypted or decrypted in
 * place with a password.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Config;
using EvneNo.Console.Data;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data;
using EvneNo.Security;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class SqlExportConfig : ExportConfig
    {
        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public string Sql { get; set; }

        /// <summary>
        /// No separate count query is returned, so when a total is needed the processor reads the
        /// count from the first result set of Sql and the rows from the next.
        /// </summary>
        public override Pair<string, string> GenerateSqls()
        {
            return new Pair<string, string>(null, Sql);
        }

        /// <summary>
        /// Empty text is left unchanged here and in Decrypt; otherwise Sql is replaced by its
        /// encrypted form.
        /// </summary>
        public override void Encrypt(string password)
        {
            if (!StringUtility.IsNullOrEmpty(Sql))
            {
                Sql = EncryptionHelper.EncryptData(Sql, password);
            }
        }

        public override void Decrypt(string password)
        {
            if (!StringUtility.IsNullOrEmpty(Sql))
            {
                Sql = EncryptionHelper.DecryptData(Sql, password);
            }
        }
    }
}
