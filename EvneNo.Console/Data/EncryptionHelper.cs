/*
 * Password encryption derives an AES-256 key from the password and a new 16-byte salt. It stores
 * the salt, the IV and the ciphertext together, so DecryptData can rebuild the same key from the
 * password alone. CreateAes is the key derivation that both directions share. The RSA part keeps a
 * key pair in the machine key store. It wraps a provider in ICryptoTransform classes, and
 * RsaBlocks cuts their input into blocks and encrypts or decrypts one block at a time, so a
 * CryptoStream can push data of any length through RSA.
 */
using System;
using System.Security.Cryptography;

namespace EvneNo.Data
{
    public static partial class EncryptionHelper
    {
        /// <summary>Random bytes of the length, from the cryptographic generator (salts, keys).</summary>
        public static byte[] GeneratePassword(int length)
        {
            // A length of zero gives an empty array.
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }

        /// <summary>Text encrypted with a password (AES, key from the password and a random salt): Base64 of salt, IV and data.</summary>
        public static string EncryptData(string text, string password)
        {
            // The random salt gives the same password a new key on each call.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
            {
                var data = System.Text.Encoding.UTF8.GetBytes(text);
                var encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                // The layout is 16 salt bytes, then the IV (16 bytes for AES), then the
                // ciphertext. A 5-byte text pads to one 16-byte block, so the result is 48 bytes
                // before Base64.
                var result = new byte[salt.Length + aes.IV.Length + encrypted.Length];
                salt.CopyTo(result, 0);
                aes.IV.CopyTo(result, salt.Length);
                encrypted.CopyTo(result, salt.Length + aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>The text of <see cref="EncryptData(string, string)"/>; a wrong password throws a CryptographicException.</summary>
        public static string DecryptData(string encrypted, string password)
        {
            var data = Convert.FromBase64String(encrypted);
            // The salt has to be read first because the key comes from it. The IV length then
            // follows from the block size.
            var salt = new byte[16];
            Array.Copy(data, salt, salt.Length);
            using (var aes = CreateAes(password, salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, salt.Length, iv, 0, iv.Length);
                using (var decryptor = aes.CreateDecryptor(aes.Key, iv))
                {
                    // The offset is 16 + 16 = 32, and everything after it is ciphertext.
                    var offset = salt.Length + iv.Length;
                    return System.Text.Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, offset, data.Length - offset));
                }
            }
        }

        /// <summary>
        /// Derives a 32-byte key (AES-256) with PBKDF2 over 10000 iterations, and a null password
        /// counts as empty. The IV stays the random one from Aes.Create: encryption stores it, and
        /// decryption passes the stored one instead.
        /// </summary>
        static Aes CreateAes(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 10000))
                aes.Key = key.GetBytes(32);
            return aes;
        }

        /// <summary>
        /// The RSA key pair kept in the machine's key container of the name, made there on first
        /// use; with <paramref name="keyXml"/> that key is put into the container.
        /// </summary>
        public static RSACryptoServiceProvider CreateRsaCryptoServiceProvider(string containerName, string keyXml)
        {
            // UseMachineKeyStore puts the container in the store of the machine rather than the
            // store of one user profile.
            var rsa = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = containerName,
                Flags = CspProviderFlags.UseMachineKeyStore,
            });
            // Without key XML, the key already in the container is kept as it is.
            if (keyXml != null)
            {
                rsa.FromXmlString(keyXml);
            }
            return rsa;
        }
    }

    /// <summary>RSA (PKCS#1 v1.5) encryption of a stream, block by block, for a CryptoStream.</summary>
    public sealed class RsaEnCryptoTransform : ICryptoTransform
    {
        readonly RSACryptoServiceProvider rsa;

        public RsaEnCryptoTransform(RSACryptoServiceProvider rsa)
        {
            this.rsa = rsa ?? throw new ArgumentNullException(nameof(rsa));
        }

        /// <summary>
        /// PKCS#1 v1.5 padding takes at least 11 bytes of each block. So a 2048-bit key (256 bytes)
        /// encrypts at most 245 plaintext bytes into 256.
        /// </summary>
        public int InputBlockSize => rsa.KeySize / 8 - 11;

        public int OutputBlockSize => rsa.KeySize / 8;

        public bool CanTransformMultipleBlocks => true;

        public bool CanReuseTransform => true;

        /// <summary>
        /// Passing false selects PKCS#1 v1.5 padding rather than OAEP, which matches the 11-byte
        /// allowance.
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) =>
            RsaBlocks.Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, InputBlockSize, b => rsa.Encrypt(b, false));

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) =>
            RsaBlocks.TransformFinal(inputBuffer, inputOffset, inputCount, InputBlockSize, OutputBlockSize, b => rsa.Encrypt(b, false));

        /// <summary>
        /// The body is empty because the provider stays with the caller, who disposes it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Reverses <see cref="RsaEnCryptoTransform"/>.</summary>
    public sealed class RsaDeCryptoTransform : ICryptoTransform
    {
        readonly RSACryptoServiceProvider rsa;

        public RsaDeCryptoTransform(RSACryptoServiceProvider rsa)
        {
            this.rsa = rsa ?? throw new ArgumentNullException(nameof(rsa));
        }

        public int InputBlockSize => rsa.KeySize / 8;

        public int OutputBlockSize => rsa.KeySize / 8 - 11;

        public bool CanTransformMultipleBlocks => true;

        public bool CanReuseTransform => true;

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) =>
            RsaBlocks.Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, InputBlockSize, b => rsa.Decrypt(b, false));

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) =>
            RsaBlocks.TransformFinal(inputBuffer, inputOffset, inputCount, InputBlockSize, OutputBlockSize, b => rsa.Decrypt(b, false));

        public void Dispose()
        {
        }
    }

    static class RsaBlocks
    {
        /// <summary>
        /// Cuts the input into blocks of blockSize, where the last block may be shorter. Each
        /// transformed block is written straight after the previous one, and the method returns the
        /// bytes written. The output must have room for every result.
        /// </summary>
        public static int Transform(byte[] input, int offset, int count, byte[] output, int outputOffset, int blockSize, Func<byte[], byte[]> transform)
        {
            var written = 0;
            for (var done = 0; done < count; done += blockSize)
            {
                var block = new byte[Math.Min(blockSize, count - done)];
                Buffer.BlockCopy(input, offset + done, block, 0, block.Length);
                var result = transform(block);
                Buffer.BlockCopy(result, 0, output, outputOffset + written, result.Length);
                written += result.Length;
            }
            return written;
        }

        public static byte[] TransformFinal(byte[] input, int offset, int count, int blockSize, int outputBlockSize, Func<byte[], byte[]> transform)
        {
            // Reserves room per block by the larger block size, then trims to what was written.
            // Encrypting 500 bytes with a 2048-bit key gives 3 blocks (245, 245, 10), 768 bytes of
            // room and 768 bytes written. Decrypting those 768 bytes gives 3 blocks of 256 and is
            // trimmed to 500.
            var output = new byte[((count + blockSize - 1) / blockSize) * Math.Max(outputBlockSize, blockSize)];
            Array.Resize(ref output, Transform(input, offset, count, output, 0, blockSize, transform));
            return output;
        }
    }
}
