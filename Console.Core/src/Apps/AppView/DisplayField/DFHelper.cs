using System;
using System.Linq;

namespace Console.Core.Apps.AppView.DisplayField
{
    internal static class DFHelper
    {
        public const string INPUT_FIELD_DEFAULT_NAME = "Field";
        public const string TIMESTAMP_DEFAULT_NAME = "TimeStamp";
        public const string RADIO_DEFAULT_NAME = "Radio";
        public const string LABEL_DEFAULT_NAME = "Label";

        public static bool NeedsDefaultDisplayName(string currentName, string defaultPrefix)
        {
            // Int32.MaxValue marks that no known prefix was found; if it is left unchanged, the
            // length test below fails and the method returns false.
            var prefixLength = Int32.MaxValue;

            // Check to see if the name still has the default prefix, which would indicate it can be updated
            if (currentName.IndexOf(defaultPrefix) != 0)
            {
                // Some objects have different names :(
                if (currentName.IndexOf(INPUT_FIELD_DEFAULT_NAME) == 0)
                {
                    prefixLength = INPUT_FIELD_DEFAULT_NAME.Length;
                }
                else if (currentName.IndexOf(TIMESTAMP_DEFAULT_NAME) == 0)
                {
                    prefixLength = TIMESTAMP_DEFAULT_NAME.Length;
                }
                else if (currentName.IndexOf(RADIO_DEFAULT_NAME) == 0)
                {
                    prefixLength = RADIO_DEFAULT_NAME.Length;
                }
                else if (currentName.IndexOf(LABEL_DEFAULT_NAME) == 0)
                {
                    prefixLength = LABEL_DEFAULT_NAME.Length;
                }
            }

            if (currentName.Length > prefixLength)
            {
                var remainingCharacters = currentName.Substring(prefixLength, currentName.Length - prefixLength);
                if (!String.IsNullOrEmpty(remainingCharacters))
                {
                    // Char.IsDigit also accepts non-ASCII decimal digits. Example: defaultPrefix
                    // "Button" with name "Label07" gives prefixLength 5 and remainder "07", so the
                    // result is true.
                    return remainingCharacters.All(x => Char.IsDigit(x));
                }
                return false;
            }
            return false;
        }
    }
}
