using System.IO;

namespace NorbeMex.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its position to its end.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
