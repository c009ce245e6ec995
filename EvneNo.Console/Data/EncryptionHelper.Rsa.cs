using System.Security.Cryptography;
using System.Text;

namespace EvneNo.Data
{
    public static partial class EncryptionHelper
    {
        /// <summary>The encoding of text that is encrypted as bytes.</summary>
        public static readonly Encoding DefaultStringEncoding = Encoding.UTF8;

        /// <summary>Bytes encrypted as <see cref="EncryptData(string, string)"/> does text: salt, IV and data.</summary>
        public static byte[] EncryptData(byte[] data, string password)
        {
            var salt = GeneratePassword(16);
            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
            {
                var encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                var result = new byte[salt.Length + aes.IV.Length + encrypted.Length];
                salt.CopyTo(result, 0);
                aes.IV.CopyTo(result, salt.Length);
                encrypted.CopyTo(result, salt.Length + aes.IV.Length);
                return result;
            }
        }

        /// <summary>A new RSA key pair as XML: First the private key, Second the public key.</summary>
        public static Pair<string, string> GenerateRsaKeyPair()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                return new Pair<string, string>(rsa.ToXmlString(true), rsa.ToXmlString(false));
            }
        }

        /// <summary>Data that a client encrypted with the public key, decrypted with the private key (XML).</summary>
        public static byte[] DecryptPassword(byte[] data, string privateKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                return rsa.Decrypt(data, false);
            }
        }
    }
}
