using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PsrApi.Internals
{
    /// <summary>
    /// UTF-8 text conversion and joining / splitting of byte arrays at a separator.
    /// </summary>
    internal static class PsrStringExtensions
    {
        public static byte[] GetBytes(this string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string GetText(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        public static byte[] BytesConcat(byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// Splits the bytes at each occurrence of the separator; the separator is not part of any piece.
        /// </summary>
        public static byte[][] BytesSeparate(this byte[] bytes, byte[] separator)
        {
            List<byte[]> pieces = new List<byte[]>();
            int start = 0;
            for (int i = 0; i <= bytes.Length - separator.Length; i++)
            {
                int j = 0;
                while (j < separator.Length && bytes[i + j] == separator[j]) j++;
                if (j < separator.Length) continue;
                pieces.Add(bytes.Skip(start).Take(i - start).ToArray());
                start = i + separator.Length;
                i = start - 1;
            }
            pieces.Add(bytes.Skip(start).ToArray());
            return pieces.ToArray();
        }
    }
}
