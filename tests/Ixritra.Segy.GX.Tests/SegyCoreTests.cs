/*
 * Checks the Ixritra.Segy.Core pieces that the exports rely on: decoding single samples by
 * FieldSize, swapping byte order inside a buffer, opening a SEG-Y file written by TestData in
 * either byte order, and reading trace header fields. The tests call FieldProperty, BitUtils,
 * SegyReader and TraceHeader directly, and only the reader tests touch files on disk.
 */
using System;
using System.IO;
using Ixritra.Segy.Core;
using Ixritra.Segy.Core.Exceptions;
using Ixritra.Segy.Utilities;
using Xunit;

namespace Ixritra.Segy.GX.Tests
{
    public class SegyCoreTests
    {
        [Theory]
        [InlineData(0xC276A000u, -118.625f)]
        public void IbmFloat_IsDecodedFromLittleEndianBytes(uint ibm, float expected)
        {
            // BitConverter gives the 32-bit pattern in the machine's byte order, which is little
            // endian on the usual platforms, and that is the order FloatBitConvert is handed here.
            Assert.Equal(expected, FieldProperty.FloatBitConvert(FieldSize.IBMFloat32, BitConverter.GetBytes(ibm), 0));
        }

        [Fact]
        public void IntegerAndIeeeSamples_AreDecodedAtTheirOffset()
        {
            // The first byte belongs to no sample, so each decode must start exactly at its
            // offset: 1, 2, 4 and 8 for sizes of 1, 2, 4 and 4 bytes.
            byte[] bytes = new byte[] { 9, 0xFD, 0xFE, 0xFF, 0xFB, 0xFF, 0xFF, 0xFF, 0, 0, 0xC0, 0x3F };

            Assert.Equal(-3f, FieldProperty.FloatBitConvert(FieldSize.Int8, bytes, 1));
            Assert.Equal(-2f, FieldProperty.FloatBitConvert(FieldSize.Int16, bytes, 2));
            Assert.Equal(-5f, FieldProperty.FloatBitConvert(FieldSize.Int32, bytes, 4));
            Assert.Equal(1.5f, FieldProperty.FloatBitConvert(FieldSize.IEEEFloat32, bytes, 8));
        }

        [Fact]
        public void ByteSwapping_CoversTheSampleWindowUpToAndIncludingItsLastSample()
        {
            byte[] window = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            byte[] whole = (byte[])window.Clone();

            BitUtils.MakeBufferLittleEndian(ref window, FieldSize.IEEEFloat32, 4, 8);
            BitUtils.MakeBufferLittleEndian(ref whole, FieldSize.Int16);

            // Only the 4-byte words at 4 and 8 are reversed, while bytes 0-3 and 12-15 stay as
            // they were. So the window starts at the first number and includes the sample that
            // starts at the second. Without those arguments the whole buffer is swapped in 2-byte
            // pairs.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 7, 6, 5, 4, 11, 10, 9, 8, 12, 13, 14, 15 }, window);
            Assert.Equal(new byte[] { 1, 0, 3, 2, 5, 4, 7, 6, 9, 8, 11, 10, 13, 12, 15, 14 }, whole);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Reader_TakesTheHeadersInTheFilesByteOrder(bool bigEndian)
        {
            SegyReader reader = new SegyReader(TestData.WriteSegy(TestData.NewFolder(), 7, 3, 5, bigEndian));

            Assert.Equal(bigEndian, reader.isBigEndian);
            Assert.Equal(FieldSize.IEEEFloat32, reader.BinaryHeader.DataTypeSize);
            Assert.Equal(3, reader.Traces.Samples.Count);
            // The 2000 that WriteSegy puts in the binary header comes back as 2.0.
            Assert.Equal(2.0, reader.Traces.Samples.Interval);
            // 3200-byte text header plus 400-byte binary header.
            Assert.Equal(3600, reader.FirstTraceBytePosition);
            // With no windowing set, the defaults cover all 7 traces counted from 1 and all 3
            // samples counted from 0, each with a step of 1.
            Assert.Equal(new[] { 1, 7, 1, 0, 2, 1 }, new[] { reader.Traces.WindowingStart, reader.Traces.WindowingEnd, reader.Traces.DecimationFactor, reader.Traces.Samples.WindowingStart, reader.Traces.Samples.WindowingEnd, reader.Traces.Samples.DecimationFactor });
        }

        [Fact]
        public void Reader_RefusesAnUnknownSampleFormat()
        {
            string segy = TestData.WriteSegy(TestData.NewFolder(), 1, 1, 4);

            // WriteSegy stores the 4 as the format code, and the constructor is expected to reject
            // it.
            Assert.Throws<InvalidFileException>(() => new SegyReader(segy));
        }

        [Fact]
        public void TraceHeader_ReadsSignedFieldsInTheEnumOrder()
        {
            byte[] header = new byte[240];
            // Positions are 1-based: field 71 reads bytes 70-71 and field 181 reads bytes 180-183,
            // most significant byte first, which gives -100 and 7.
            header[70] = 0xFF;
            header[71] = 0x9C;
            header[183] = 7;
            Traces traces = new Traces();
            traces.Properties.Add("Y", new FieldProperty(181, FieldSize.Int32));
            traces.Properties.Add("ScalarForCoordinates", new FieldProperty(71, FieldSize.Int16));

            TraceHeader th = TraceHeader.CreateFromTraceHeaderBytes(traces, header, true);

            // Y was added first, yet ScalarForCoordinates must come out first, so the key order is
            // fixed by the reader and not by insertion.
            Assert.Equal(new[] { "ScalarForCoordinates", "Y" }, th.Properties.Keys);
            Assert.Equal(new object[] { -100, 7 }, th.Properties.Values);
        }
    }
}
