// Stands in for the server's DECRYPTBYPASSPHRASE: the stand-in keeps encrypted columns as
// EvneNo.Data.EncryptionHelper.EncryptData text, and this function reads them back.
using System;
using System.Data.SQLite;
using EvneNo.Data;

namespace SqlServer
{
    [SQLiteFunction(Name = "DECRYPTBYPASSPHRASE", Arguments = 2, FuncType = FunctionType.Scalar)]
    class DecryptByPassphrase : SQLiteFunction
    {
        public override object Invoke(object[] args) =>
            args[1] is string text && args[0] is string passphrase ? EncryptionHelper.DecryptData(text, passphrase) : null;
    }
}
