using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Provides default database table with <c>Id</c> and <c>VarChar(400)</c> <c>Name</c> fields support.
    /// </summary>
    public abstract class DbTableWithNameAndId : DbTableWithId
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbTableWithNameAndId"/> class.
        /// </summary>
        protected DbTableWithNameAndId() => this.Name = this.GetFieldName("Name");

        /// <summary>
        /// Gets or sets the name of the <c>Name</c> field.
        /// </summary>
        public SqlFieldName Name { get; protected set; }
    }
}
