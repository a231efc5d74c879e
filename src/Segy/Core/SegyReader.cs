/*
 * Opens a SEG-Y file and reads what the exports need from its headers. The 3200-byte text header
 * is skipped; the 400-byte binary header gives the sample interval, the samples per trace and the
 * sample format code, whose byte order also tells the byte order of the whole file. Every trace
 * is taken to have a 240-byte header and the same number of samples, so the trace count follows
 * from the file length. The caller sets the survey type and narrows the trace and sample windows.
 */
namespace Ixritra.Segy.Core
{
    using System.IO;
    using Ixritra.Segy.Core.Exceptions;
    using Ixritra.Segy.Utilities;

    public enum SurveyType
    {
        Survey2D,
        Survey3D
    }

    public class SegyReader
    {
        public const int TextHeaderLength = 3200;
        public const int BinaryHeaderLength = 400;

        public SegyReader(string fileName)
        {
            FileName = fileName;
            byte[] headers = new byte[TextHeaderLength + BinaryHeaderLength];
            long fileLength;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fileLength = fs.Length;
                if (fs.Read(headers, 0, headers.Length) != headers.Length)
                {
                    throw new InvalidFileException("File too short for the SEG-Y headers.");
                }
            }

            // SEG-Y files are big-endian, but some writers use little-endian: the format code at
            // bytes 3225-3226 is only a known code when read in the file's own byte order.
            int bigEndianCode = ReadInt16(headers, 3224, true);
            isBigEndian = BinaryHeader.FormatCodes.ContainsKey(bigEndianCode);
            int formatCode = isBigEndian ? bigEndianCode : ReadInt16(headers, 3224, false);
            if (!BinaryHeader.FormatCodes.ContainsKey(formatCode))
            {
                throw new InvalidFileException("Unsupported SEG-Y sample format code " + bigEndianCode + ".");
            }

            BinaryHeader = new BinaryHeader(BinaryHeader.FormatCodes[formatCode]);
            // Samples per trace and the interval are unsigned.
            int sampleCount = ReadInt16(headers, 3220, isBigEndian) & 0xFFFF;
            if (sampleCount == 0)
            {
                throw new InvalidFileException("The binary header gives no samples per trace.");
            }

            // Extended text headers (bytes 3505-3506) sit between the binary header and the first
            // trace.
            int extendedHeaders = ReadInt16(headers, 3504, isBigEndian);
            FirstTraceBytePosition = TextHeaderLength + BinaryHeaderLength + (extendedHeaders > 0 ? extendedHeaders * TextHeaderLength : 0);

            // The interval is stored in microseconds and kept in milliseconds.
            Samples samples = new Samples(sampleCount, (ReadInt16(headers, 3216, isBigEndian) & 0xFFFF) / 1000.0);
            long traceLength = TraceHeader.TotalByteLength + (long)sampleCount * ((int)BinaryHeader.DataTypeSize & 0x0F);
            Traces = new Traces((int)((fileLength - FirstTraceBytePosition) / traceLength), samples);
            Projection = new Projection(string.Empty);
        }

        public string FileName { get; private set; }

        public SurveyType SurveyType { get; set; }

        public Traces Traces { get; private set; }

        public BinaryHeader BinaryHeader { get; private set; }

        public bool isBigEndian { get; private set; }

        public long FirstTraceBytePosition { get; private set; }

        /// <summary>
        /// SEG-Y carries no projection, so it is empty until the host assigns the survey's one.
        /// </summary>
        public Projection Projection { get; set; }

        private static int ReadInt16(byte[] bytes, int offset, bool bigEndian)
        {
            return bigEndian ? (short)(bytes[offset] << 8 | bytes[offset + 1]) : (short)(bytes[offset + 1] << 8 | bytes[offset]);
        }
    }

    public class BinaryHeader
    {
        /// <summary>
        /// The SEG-Y sample format codes that can be read, with their sample layout.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<int, FieldSize> FormatCodes = new System.Collections.Generic.Dictionary<int, FieldSize>
        {
            { 1, FieldSize.IBMFloat32 },
            { 2, FieldSize.Int32 },
            { 3, FieldSize.Int16 },
            { 5, FieldSize.IEEEFloat32 },
            { 8, FieldSize.Int8 }
        };

        internal BinaryHeader(FieldSize dataTypeSize)
        {
            DataTypeSize = dataTypeSize;
        }

        /// <summary>
        /// The sample layout; its low four bits are the bytes per sample.
        /// </summary>
        public FieldSize DataTypeSize { get; private set; }
    }

    public class Projection
    {
        private readonly string xml;

        public Projection(string xml)
        {
            this.xml = xml;
        }

        public void IGetXML(ref string xml)
        {
            xml = this.xml;
        }
    }
}
