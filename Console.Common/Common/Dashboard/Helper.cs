/*
 * Input-validation and formatting helpers, with small supporting types. IsLegalString picks a
 * character check for each AllowedCharType, and each check also accepts the Back and Enter codes
 * from Key. FormatIPAddress and FormatPort rewrite their text in place and report whether it is
 * valid. Lang.Get returns its key unchanged, and DbHandlerBase3 reports fixed values.
 */
using Console.Model;
using System;
using System.Net;

namespace Console.Common.Dashboard
{
    public interface IDbHandlerBase
    {
        int ExecuteNonQuery(string sql);
        bool TableExists(string tableName);
    }
    /// <summary>
    /// Reports connected and a row count of "0" in every case; neither property depends on state.
    /// </summary>
    public class DbHandlerBase3
    {
        public bool IsConnected { get { return true; } }
        public string RowCount { get { return "0"; } }
    }

    public class Lang
    {
        /// <summary>
        /// Returns the name it receives, so callers get the lookup key as the message text.
        /// </summary>
        public static string Get(string name)
        {
            return name;
        }
    }

    public enum Key
    {
        Back = 0x08,
        Enter = 13, // AKA VK_RETURN
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        F7 = 0x76,
        Cancel = 0x18,
        BackJourneys = 0
    }
    public static class Helper
    {
        public static bool IsLegalString(AllowedCharType type, string str)
        {
            // msg stays null unless a check fails, so the result is true exactly when no check
            // failed. An AllowedCharType with no case here leaves msg null and passes.
            string msg = null;
            switch(type)
            {
                case AllowedCharType.Digit:
                    // For example, "12\r" passes because '\r' is 13, which is Enter. "12a" fails.
                    if (!StringIsDigits(str))
                    {
                        msg += "\r\n" + string.Format(Lang.Get("msg_only_digits"), "\r\n");
                    }
                    break;
                case AllowedCharType.Numeric:
                    if (!StringIsNumeric(str))
                    {
                        msg += "\r\n" + string.Format(Lang.Get("msg_only_numeric"), "\r\n");
                    }
                    break;
                case AllowedCharType.Alpha:
                    if (!StringIsLetters(str))
                    {
                        msg += "\r\n" + string.Format(Lang.Get("msg_only_alpha"), "\r\n");
                    }
                    break;
                case AllowedCharType.AlphaDigit:
                    if (!StringIsLettersOrDigits(str))
                    {
                        msg += "\r\n" + string.Format(Lang.Get("msg_alpha_digit"), "\r\n", "\r\n");
                    }
                    break;
            }
            return (msg == null);
        }
        /// <summary>
        /// An empty string passes because the loop never runs. A null string throws on str.Length.
        /// </summary>
        static internal bool StringIsDigits(string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                if (!Char.IsDigit(str[i]) && 
                    str[i] != (char)Console.Common.Dashboard.Key.Back && 
                    str[i] != (char)Console.Common.Dashboard.Key.Enter)
                {
                    return false;
                }
            }
            return true;
        }
        static internal bool StringIsNumeric(string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                // Any number of '.' characters is accepted, so "1.2.3" passes. A sign is not
                // accepted.
                if (!Char.IsDigit(str[i]) && str[i] != '.' && 
                    str[i] != (char)Console.Common.Dashboard.Key.Back && 
                    str[i] != (char)Console.Common.Dashboard.Key.Enter)
                {
                    return false;
                }
            }
            return true;
        }
        static internal bool StringIsLetters(string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                // Char.IsLetter is Unicode-aware, so accented letters pass.
                if (!Char.IsLetter(str[i]) && 
                    str[i] != (char)Console.Common.Dashboard.Key.Back && 
                    str[i] != (char)Console.Common.Dashboard.Key.Enter)
                {
                    return false;
                }
            }
            return true;
        }
        static internal bool StringIsLettersOrDigits(string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                if (!Char.IsLetterOrDigit(str[i]) && 
                    str[i] != (char)Console.Common.Dashboard.Key.Back && 
                    str[i] != (char)Console.Common.Dashboard.Key.Enter)
                {
                    return false;
                }
            }
            return true;
        }
        public static bool FormatIPAddress(ref string ipAddress)
        {
            try
            {
                ipAddress = ipAddress.Trim();
                string[] tokens = ipAddress.Split('.');
                byte[] bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    bytes[i] = Byte.Parse(tokens[i]);
                }
                IPAddress address = new IPAddress(bytes);
                ipAddress = address.ToString();
                return true;
            }
            catch {}
            return false;
        }
        public static bool FormatPort(ref string port)
        {
            try
            {
                int p = int.Parse(port);
                // The port is rewritten even when out of range, so "08080" becomes "8080" and
                // returns false. Only 10021 to 65535 is accepted. Non-numeric text returns false
                // and stays unchanged.
                port = p.ToString();
                return (p > 10020 && p < 65536);
            }
            catch
            {}
            return false;
        }

        /// <summary>
        /// Unlike the validators above, this check and IsDigits reject Back and Enter. An empty
        /// string returns true.
        /// </summary>
        public static bool IsLetters(string str)
        {
            int count = str.Length;
            for (int i = 0; i < count; ++i)
            {
                if (!Char.IsLetter(str[i]))
                {
                    return false;
                }
            }
            return true;
        }
        public static bool IsDigits(string str)
        {
            int count = str.Length;
            for (int i = 0; i < count; ++i)
            {
                if (!Char.IsDigit(str[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// This function is used to implement using a character as a toggle value when
        /// that character cannot be modified even inside a function. The C# way to handle
        /// this is to convert the character to a string, then do this call. 
        /// </summary>
        /// <param name="input">String to act upon.</param>
        /// <param name="index">Position of the character to replace.</param>
        /// <param name="newChar">Character to put at that position.</param>
        /// <returns>A copy of input with the character at index replaced by newChar</returns>
        public static string ReplaceAt(this string input, int index, char newChar)
        {
            // An index outside 0 to Length-1 throws IndexOutOfRangeException. For example,
            // "abc".ReplaceAt(1, 'X') gives "aXc".
            char[] chars = input.ToCharArray();
            chars[index] = newChar;
            return new string(chars);
        }
    }
}
