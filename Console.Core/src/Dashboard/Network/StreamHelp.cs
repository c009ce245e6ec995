using System;
using System.IO;
using System.Xml.Serialization;

namespace Console.Core.Dashboard.Network
{
    /// <summary>
    /// The listener's wire format. Every object and file goes as an 8-byte length (little endian)
    /// followed by that many bytes; objects are XML. The MAC goes as 8 plain bytes.
    /// </summary>
    internal static class StreamHelp
    {
        private const int BUFFER_SIZE = 1024;

        public static long BytesToLong(byte[] bytes)
        {
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Null when the stream ends before count bytes came.
        /// </summary>
        public static byte[] GetAllBytesOrNull(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(bytes, got, count - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return bytes;
        }

        /// <summary>
        /// Default (null) when the other side has finished sending, or what came is not a T.
        /// </summary>
        public static T GetObj<T>(Stream stream, int bufferSize)
        {
            byte[] len = GetAllBytesOrNull(stream, sizeof(long));
            if (len == null)
                return default(T);
            byte[] bytes = GetAllBytesOrNull(stream, (int)BytesToLong(len));
            if (bytes == null)
                return default(T);
            try
            {
                using (var ms = new MemoryStream(bytes))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(ms);
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// With catchErrors a failed send returns false; otherwise it throws.
        /// </summary>
        public static bool SendObj<T>(Stream stream, T obj, int bufferSize = BUFFER_SIZE, bool catchErrors = false)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    new XmlSerializer(typeof(T)).Serialize(ms, obj);
                    return SendBytes(stream, ms.ToArray());
                }
            }
            catch (Exception) when (catchErrors)
            {
                return false;
            }
        }

        public static bool SendFile(Stream stream, string path, int bufferSize)
        {
            try
            {
                return SendBytes(stream, File.ReadAllBytes(path));
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Null on success, else the error.
        /// </summary>
        public static string GetAndSaveFile(Stream stream, string path, int bufferSize = BUFFER_SIZE)
        {
            try
            {
                byte[] len = GetAllBytesOrNull(stream, sizeof(long));
                if (len == null)
                    return "Connection closed.";
                long left = BytesToLong(len);
                byte[] buffer = new byte[bufferSize];
                using (var fs = File.Create(path))
                {
                    while (left > 0)
                    {
                        int n = stream.Read(buffer, 0, (int)Math.Min(left, bufferSize));
                        if (n <= 0)
                            return "Connection closed.";
                        fs.Write(buffer, 0, n);
                        left -= n;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static bool SendBytes(Stream stream, byte[] bytes)
        {
            stream.Write(BitConverter.GetBytes((long)bytes.Length), 0, sizeof(long));
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return true;
        }
    }
}
