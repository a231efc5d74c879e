/*
 * Reading numbers out of SEG-Y bytes: the sample layouts (FieldSize), a header field's position
 * and its value, sample conversion from little-endian bytes, byte swapping of big-endian buffers,
 * and the joining of two 32-bit halves into one 64-bit file position.
 */
namespace Ixritra.Segy.Utilities
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A number layout: the high bits are the SEG-Y format code and the low four bits the size in
    /// bytes.
    /// </summary>
    public enum FieldSize
    {
        IBMFloat32 = 0x14,
        Int32 = 0x24,
        Int16 = 0x32,
        IEEEFloat32 = 0x54,
        Int8 = 0x81
    }

    public class FieldProperty
    {
        public FieldProperty(int bytePosition, FieldSize size)
        {
            BytePosition = bytePosition;
            Size = size;
        }

        /// <summary>
        /// The field's first byte, 1-based as the SEG-Y standard counts.
        /// </summary>
        public int BytePosition { get; private set; }

        public FieldSize Size { get; private set; }

        /// <summary>
        /// Reads this signed integer field from a trace header.
        /// </summary>
        public int ReadInteger(byte[] header, bool isBigEndian)
        {
            int length = (int)Size & 0x0F;
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | header[BytePosition - 1 + (isBigEndian ? i : length - 1 - i)];
            }
            int shift = 32 - 8 * length;
            return (value << shift) >> shift;
        }

        public static float GetFloatValue(object value)
        {
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the sample at offset, already in little-endian byte order.
        /// </summary>
        public static float FloatBitConvert(FieldSize size, byte[] bytes, int offset)
        {
            switch (size)
            {
                case FieldSize.IBMFloat32:
                    return IbmToSingle(BitConverter.ToUInt32(bytes, offset));
                case FieldSize.Int32:
                    return BitConverter.ToInt32(bytes, offset);
                case FieldSize.Int16:
                    return BitConverter.ToInt16(bytes, offset);
                case FieldSize.IEEEFloat32:
                    return BitConverter.ToSingle(bytes, offset);
                case FieldSize.Int8:
                    return (sbyte)bytes[offset];
                default:
                    throw new ArgumentException("Unsupported sample format " + size + ".");
            }
        }

        /// <summary>
        /// IBM single precision: a sign bit, a base-16 exponent biased by 64, and a 24-bit fraction.
        /// </summary>
        private static float IbmToSingle(uint ibm)
        {
            double fraction = (ibm & 0x00FFFFFF) / 16777216.0;
            double value = fraction * Math.Pow(16, (int)((ibm >> 24) & 0x7F) - 64);
            return (float)((ibm & 0x80000000) != 0 ? -value : value);
        }
    }

    public static class BitUtils
    {
        public static void MakeBufferLittleEndian(ref byte[] buffer, FieldSize size)
        {
            MakeBufferLittleEndian(ref buffer, size, 0, buffer.Length - ((int)size & 0x0F));
        }

        /// <summary>
        /// Reverses each sample's bytes from the sample at byte offset start up to and including
        /// the sample at byte offset end.
        /// </summary>
        public static void MakeBufferLittleEndian(ref byte[] buffer, FieldSize size, int start, int end)
        {
            int width = (int)size & 0x0F;
            for (int offset = start; offset <= end; offset += width)
            {
                Array.Reverse(buffer, offset, width);
            }
        }
    }

    /// <summary>
    /// A 64-bit value set as two 32-bit halves.
    /// </summary>
    public class IntegerTypes
    {
        /// <summary>
        /// The low 32 bits.
        /// </summary>
        public int Integer0 { get; set; }

        /// <summary>
        /// The high 32 bits.
        /// </summary>
        public int Integer1 { get; set; }

        public long Long0
        {
            get { return ((long)Integer1 << 32) | (uint)Integer0; }
        }
    }
}
