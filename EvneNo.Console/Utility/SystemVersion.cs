/*
 * A version of up to three parts that TryParse reads from dotted text, where -1 marks a part given
 * as any value.
 */
using System.Runtime.Serialization;

namespace EvneNo
{
    /// <summary>
    /// Major.Minor.Build version; a part that is missing or negative (such as "7.-1") stands for
    /// any value.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class SystemVersion
    {
        public SystemVersion(int major, int minor = -1, int build = -1)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        [DataMember]
        public int Major { get; private set; }

        [DataMember]
        public int Minor { get; private set; }

        [DataMember]
        public int Build { get; private set; }

        public static bool TryParse(string value, out SystemVersion result)
        {
            result = null;
            var parts = (value ?? string.Empty).Trim().Split('.');
            if (parts.Length > 3)
                return false;
            // Parts beyond the text's count keep -1. For example, "7" gives 7, -1, -1.
            var numbers = new[] { -1, -1, -1 };
            for (var i = 0; i < parts.Length; i++)
            {
                // An empty part fails here, so "" and "7." both return false. Since int.TryParse
                // takes a sign, "7.-1" gives 7, -1, -1.
                if (!int.TryParse(parts[i], out numbers[i]))
                    return false;
            }
            // Only the major part is refused when negative.
            if (numbers[0] < 0)
                return false;
            result = new SystemVersion(numbers[0], numbers[1], numbers[2]);
            return true;
        }

        /// <summary>
        /// Wildcard parts print as -1, so SystemVersion(7) gives "7.-1.-1".
        /// </summary>
        public override string ToString() => Major + "." + Minor + "." + Build;
    }
}
