using System;

namespace EvneNo.Console.Reports.Design
{
    using Entities;

    /// <summary>
    ///     A <see cref="ColumnConfig"/> instance that refers to a simple field. That is, a static string value.
    /// </summary>
    internal class SimpleColumnConfig : ColumnConfig
    {
        private readonly Field field;

        /// <summary>
        ///     Constructs a new <see cref="SimpleColumnConfig"/> instance with the given design-specific field and
        ///     no design-time GUI friendly version of this instance.
        /// </summary>
        /// <param name="field">The design-specific field.</param>
        public SimpleColumnConfig(Field field) : this(field, null)
        {
        }

        /// <summary>
        ///     Constructs a new <see cref="SimpleColumnConfig"/> instance with the given design-specific field
        ///     and an optional design-time GUI friendly version of this instance.
        /// </summary>
        /// <param name="field">The design-specific field.</param>
        /// <param name="designConfig">The optional design-time GUI friendly version of this instance.</param>
        public SimpleColumnConfig(Field field, ColumnConfig designConfig)
        {
            // Because the field is readonly and assigned only after this check, GetField never
            // returns null.
            if(field == null)
                throw new ArgumentNullException(nameof(field));

            this.field = field;
            // Null is accepted here and means that GetDesignedConfig returns this instance.
            DesignConfig = designConfig;
        }

        /// <summary>
        ///     Gets or sets the optional design-time GUI friendly version of this instance
        /// </summary>
        public ColumnConfig DesignConfig { get; set; }

        /// <summary>
        ///     Gets the associated design-specific <see cref="Field"/>.
        /// </summary>
        /// <returns>The design-specific <see cref="Entities.Field"/>.</returns>
        public override Field GetField()
        {
            return field;
        }

        /// <summary>
        ///     Not supported; a simple column cannot generate a declaration.
        /// </summary>
        /// <param name="config">The runtime config.</param>
        /// <param name="generator">The generator itself.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        internal override FieldDeclaration GenerateDeclaration(RuntimeConfig config, SqlGenerator generator)
        {
            // Any path that builds a query must not reach a simple column, or it fails here with
            // no message.
            throw new InvalidOperationException();
        }

        /// <summary>
        ///     Not supported; a simple column cannot generate an alias.
        /// </summary>
        /// <param name="generator">The generator itself.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        protected override string GenerateAlias(SqlGenerator generator)
        {
            // Throws for the same reason as GenerateDeclaration; a simple column never produces an
            // alias.
            throw new InvalidOperationException();
        }

        /// <summary>
        ///     Returns the current instance unless this instance contains a <see cref="DesignConfig"/>, in which
        ///     case, the <see cref="DesignConfig"/> is returned.
        /// </summary>
        /// <returns>This instance or the <see cref="DesignConfig"/>, if it exists.</returns>
        public override ColumnConfig GetDesignedConfig()
        {
            // DesignConfig is settable, so the result can change after construction. A null
            // DesignConfig falls back to this instance, so the result is never null. The returned
            // config's own GetDesignedConfig is not consulted.
            return DesignConfig ?? this;
        }
    }
}
