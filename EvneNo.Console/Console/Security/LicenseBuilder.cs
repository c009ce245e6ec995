using System;
using System.Text;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Builder for licence files.
    /// </summary>
    public class LicenseBuilder
    {
        /// <summary>
        /// Keyword for <c>true</c> value.
        /// </summary>
        public const string YesKeyword = "Yes";

        /// <summary>
        /// Keyword for <c>false</c> value.
        /// </summary>
        public const string NoKeyword = "No";

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseBuilder" /> class.
        /// </summary>
        public LicenseBuilder()
        {
            Builder = new StringBuilder();
        }

        /// <summary>
        /// Gets the license string builder.
        /// </summary>
        /// <value>The license string builder.</value>
        public StringBuilder Builder { get; }

        /// <summary>
        /// Writes license section.
        /// </summary>
        /// <param name="name">The section name.</param>
        /// <param name="newLine">if set to <c>true</c> write new line before the section.</param>
        public void WriteSection( string name, bool newLine = true )
        {
            // The first section is written without a leading blank line, so the text starts
            // directly with its header.
            if ( newLine )
            {
                Builder.AppendLine();
            }

            Builder.AppendFormat( "[{0}]", name );
            Builder.AppendLine();
        }

        /// <summary>
        /// Writes string option.
        /// </summary>
        /// <param name="name">Option name.</param>
        /// <param name="value">Option value.</param>
        public void WriteOption( string name, string value )
        {
            // Name and value are written unescaped, so a value with a line break or a leading '['
            // would be read back as separate lines.
            Builder.AppendFormat( "{0}={1}", name, value );
            Builder.AppendLine();
        }

        /// <summary>
        /// Writes boolean option.
        /// </summary>
        /// <param name="name">Option name.</param>
        /// <param name="value">Option value.</param>
        public void WriteOption( string name, bool value )
        {
            // These keywords are what ParseOption and isSet recognise, ignoring case.
            WriteOption( name, value ? YesKeyword : NoKeyword );
        }

        /// <summary>
        /// Writes flag option.
        /// </summary>
        /// <param name="name">Option name.</param>
        public void WriteOption( string name )
        {
            // A bare flag is written as an explicit Yes, because the parser ignores lines that
            // have no '='.
            WriteOption( name, true );
        }

        /// <summary>
        /// Writes integer option.
        /// </summary>
        /// <param name="name">Option name.</param>
        /// <param name="value">Option value.</param>
        public void WriteOption( string name, int value )
        {
            WriteOption( name, value.ToString() );
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this license.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this license.</returns>
        public override string ToString()
        {
            return Builder.ToString();
        }
    }
}
