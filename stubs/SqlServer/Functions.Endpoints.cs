// Stands in for the server's DECRYPTBYPASSPHRASE: the stand-in keeps encrypted columns as
// EvneNo.Data.EncryptionHelper.EncryptData text, and this function reads them back. Also the
// address functions of the endpoints: func_IPToInt and func_MacToString.
using System;
using System.Data.SQLite;
using EvneNo;
using EvneNo.Data;

namespace SqlServer
{
    [SQLiteFunction(Name = "DECRYPTBYPASSPHRASE", Arguments = 2, FuncType = FunctionType.Scalar)]
    class DecryptByPassphrase : SQLiteFunction
    {
        public override object Invoke(object[] args) =>
            args[1] is string text && args[0] is string passphrase ? EncryptionHelper.DecryptData(text, passphrase) : null;
    }

    /// <summary>func_IPToInt(octet1, octet2, octet3, octet4): the address as a number, the first octet highest; null when an octet is.</summary>
    [SQLiteFunction(Name = "func_IPToInt", Arguments = 4, FuncType = FunctionType.Scalar)]
    class IPToInt : SQLiteFunction
    {
        public override object Invoke(object[] args) => Array.Exists(args, a => a == null || a is DBNull)
            ? null : (object)ConversionHelper.IPAddressToLong(Array.ConvertAll(args, a => Convert.ToByte(a)));
    }

    /// <summary>func_MacToString(address): the address's bytes as text, as the library shows them (00-1A-2B-...).</summary>
    [SQLiteFunction(Name = "func_MacToString", Arguments = 1, FuncType = FunctionType.Scalar)]
    class MacToString : SQLiteFunction
    {
        public override object Invoke(object[] args) => args[0] is byte[] address ? ConversionHelper.MacAddressToString(address) : null;
    }
}
