/*
 * Base for the key record formatters. Serialize writes nil for a null record, or else an array
 * header with the field count set by the subclass, and then lets the subclass write its fields.
 * WriteFields must write exactly that many, or the header is wrong. Deserialize mirrors this: it
 * returns null for nil and checks the header before the subclass reads.
 */
using System.Buffers;
using MessagePack;
using MessagePack.Formatters;

namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// Writes a key record as a MessagePack array of its fields and null as nil; an array of
    /// another length is refused.
    /// </summary>
    public abstract class KeyRecordFormatter<T> : IMessagePackFormatter<T> where T : class
    {
        private readonly int _fieldCount;

        protected KeyRecordFormatter(int fieldCount)
        {
            _fieldCount = fieldCount;
        }

        public void Serialize(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }
            writer.WriteArrayHeader(_fieldCount);
            WriteFields(ref writer, value, options);
        }

        public T Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }
            // A header with another count throws before any field is read. For example, reading a
            // two-field EccPublicKey record with a one-field formatter throws, so a record of the
            // wrong shape is never misread.
            if (reader.ReadArrayHeader() != _fieldCount)
            {
                throw new MessagePackSerializationException($"{typeof(T).Name} has {_fieldCount} fields");
            }
            return ReadFields(ref reader, options);
        }

        protected abstract void WriteFields(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options);

        protected abstract T ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options);

        protected static byte[] ReadBytes(ref MessagePackReader reader)
        {
            // Copies the binary field into a new array. A nil field gives null instead of an empty
            // array.
            return reader.ReadBytes()?.ToArray();
        }
    }
}
