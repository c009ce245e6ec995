namespace EvneNo.Data.SqlBuilder
{
    /// <summary>An encrypted column read decrypted with the database passphrase.</summary>
    public class SqlDecryptSelectField : SqlSelectField
    {
        public SqlDecryptSelectField(SqlFieldName field, string alias = null, bool asString = false)
            : base(SqlHelper.GetDecryptField(field.ToString(), null, asString), alias)
        {
        }
    }
}
