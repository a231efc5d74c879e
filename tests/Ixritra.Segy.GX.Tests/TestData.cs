/*
 * Builds the inputs the export tests need and reads back their outputs. The inputs are SEG-Y files
 * written byte by byte in either byte order, a 3D index database in its text form, and host
 * settings that point at them. RunExample calls the example's Main in-process with standard error
 * captured, while Lines, Channel and ReadVoxel read the databases and voxel text files it
 * produces. All of this goes through the host's global settings and the process-wide
 * Console.Error, which is why test parallelization is off for the assembly. Header and sample
 * values come from small formulas, so any expected value can be recomputed from the trace and
 * sample numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using CGXNETCore = GeoEngine.Core.GXNetX.CGXNETCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixritra.Segy.GX.Tests
{
    /// <summary>
    /// Writes the SEG-Y files and index databases that the tests export, runs the example as the
    /// host would, and reads back what the exports wrote.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// The value Write3D writes into the Mask channel for masked bins.
        /// </summary>
        public const int Dummy = -2147483647;

        /// <summary>
        /// Each entry is group.name, and ResetHost splits it at the dot into the two arguments of
        /// CSYS.SetString.
        /// </summary>
        private static readonly string[] Settings =
        {
            "SEGY_XYZ_EXPORT.XYZ_FILENAME_STRING", "SEGY_EXPORT_GDB.GDB_FILE", "SEGY_EXPORT_GDB.SELECTED_TRACE_FIELDS",
            "SEGY_EXPORT_VOXEL.VOXEL_FILE", "SEGY_USER_CONFIG.INDEX_GDB_STRING", "SEGY_USER_CONFIG.INDEX_GDB_MASK_CHANNEL_STRING",
            "SEGY_USER_CONFIG.SEGY_3D_SURVEY_ORIENTATION_INT", "SEGY_USER_SELECTION.SEGY_3D_WINDOWING_ENABLED_INT",
        };

        /// <summary>
        /// Clears the settings that the tests use, makes the host scripted, and lets WinForms
        /// post worker events to this thread.
        /// </summary>
        public static void ResetHost()
        {
            CSYS.SetInteractive(0);
            foreach (string setting in Settings)
            {
                CSYS.SetString(setting.Split('.')[0], setting.Split('.')[1], string.Empty);
            }
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public static string NewFolder()
        {
            // A new GUID folder per call lets each test write data.sgy and its outputs without
            // meeting files from other tests.
            string folder = Path.Combine(Path.GetTempPath(), "segy-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The four coordinate formulas use separate ranges, so for traces below 10000 each value
        /// shows which field and trace it came from. Trace 3 gives 10003, 20003, 30003 and 40003.
        /// </summary>
        public static int RecX(int trace) { return 10000 + trace; }

        public static int RecY(int trace) { return 20000 + trace; }

        public static int CdpX(int trace) { return 30000 + trace; }

        public static int CdpY(int trace) { return 40000 + trace; }

        /// <summary>
        /// Sample s (0-based) of trace t (1-based); exact in IBM and IEEE floats.
        /// </summary>
        public static float Sample(int trace, int sample) { return trace * 100 + sample + 0.25f; }

        /// <summary>
        /// Writes data.sgy with a 2 ms interval, format 1 (IBM) or 5 (IEEE).
        /// </summary>
        public static string WriteSegy(string folder, int traces, int samples, int format = 1, bool bigEndian = true, short scalar = -100)
        {
            string path = Path.Combine(folder, "data.sgy");
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // A 3200-byte all-zero text header comes first. Then the 400-byte binary header
                // holds the interval of 2000 (2 ms), the sample count and the format code at byte
                // offsets 16, 20 and 24.
                writer.Write(new byte[3200]);
                byte[] binary = new byte[400];
                Put(binary, 16, 2000, 2, bigEndian);
                Put(binary, 20, samples, 2, bigEndian);
                Put(binary, 24, format, 2, bigEndian);
                writer.Write(binary);
                for (int t = 1; t <= traces; t++)
                {
                    byte[] header = new byte[240];
                    // Trace header fields at 0-based offsets: scalar at 70, RecX and RecY at 80
                    // and 84, CdpX and CdpY at 180 and 184.
                    Put(header, 70, scalar, 2, bigEndian);
                    Put(header, 80, RecX(t), 4, bigEndian);
                    Put(header, 84, RecY(t), 4, bigEndian);
                    Put(header, 180, CdpX(t), 4, bigEndian);
                    Put(header, 184, CdpY(t), 4, bigEndian);
                    writer.Write(header);
                    for (int s = 0; s < samples; s++)
                    {
                        byte[] bytes = new byte[4];
                        // Format 1 gets the IBM pattern from ToIbm, and any other format gets the
                        // float's IEEE bits. Either way each trace is 240 + 4 * samples bytes.
                        Put(bytes, 0, format == 1 ? ToIbm(Sample(t, s)) : BitConverter.ToUInt32(BitConverter.GetBytes(Sample(t, s)), 0), 4, bigEndian);
                        writer.Write(bytes);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Writes data.sgy past 2 GB: traces of one sample, all empty but the last, a copy of
        /// trace 1 of WriteSegy.
        /// </summary>
        public static string WriteSegyPast2GB(string folder, int traces)
        {
            string path = WriteSegy(folder, 1, 1);
            // Every byte after the first 3600 belongs to the single trace, 244 bytes in all.
            byte[] trace = File.ReadAllBytes(path).Skip(3600).ToArray();
            using (FileStream file = new FileStream(path, FileMode.Open))
            {
                // The cast to long keeps traces * 244 from overflowing int. For 9000000 traces the
                // file becomes 2196003600 bytes, and the copy written over its end becomes the
                // last trace.
                file.SetLength(3600 + (long)traces * trace.Length);
                file.Seek(-trace.Length, SeekOrigin.End);
                file.Write(trace, 0, trace.Length);
            }
            return path;
        }

        /// <summary>
        /// Writes a 3D SEG-Y file, traces in inline-major order, and its index database: lines
        /// L(inline) with CrossLine, PosLow, PosHigh, X = inline + crossline / 100, Y = crossline
        /// and Mask, where masked bins get the dummy.
        /// </summary>
        public static string Write3D(string folder, int[] inlines, int[] crosslines, int samples, params int[] maskedInlineCrossline)
        {
            // Traces are inline-major, so inline index a and crossline index b map to trace a *
            // crosslines.Length + b + 1.
            string segy = WriteSegy(folder, inlines.Length * crosslines.Length, samples);
            List<string> text = new List<string> { "CHAN CrossLine 3 1", "CHAN PosLow 3 1", "CHAN PosHigh 3 1", "CHAN X 5 1", "CHAN Y 5 1", "CHAN Mask 3 1" };
            text.AddRange(inlines.Select(i => "LINE L" + i + " 0"));
            for (int a = 0; a < inlines.Length; a++)
            {
                // maskedInlineCrossline holds inline, crossline pairs, and a bin is masked when
                // any pair matches it.
                Func<int, bool> masked = b => Enumerable.Range(0, maskedInlineCrossline.Length / 2).Any(m => maskedInlineCrossline[2 * m] == inlines[a] && maskedInlineCrossline[2 * m + 1] == crosslines[b]);
                // PosLow is the trace's byte offset, 3600 + index * (240 + 4 * samples). With 4
                // samples, inline index 1 and crossline index 2 of 3 give 3600 + 5 * 256 = 4880.
                // PosHigh stays 0, X comes from X(inline, crossline), and Y is the crossline.
                Func<int, object>[] channels =
                {
                    b => crosslines[b], b => 3600 + (a * crosslines.Length + b) * (240 + samples * 4), b => 0,
                    b => X(inlines[a], crosslines[b]), b => crosslines[b], b => masked(b) ? Dummy : 1,
                };
                string[] names = { "CrossLine", "PosLow", "PosHigh", "X", "Y", "Mask" };
                for (int c = 0; c < names.Length; c++)
                {
                    // Each DATA block lists one channel's values on the line, one per crossline.
                    // The lambdas read the loop's current a, which is correct only because
                    // AddRange enumerates them before a changes.
                    text.Add("DATA L" + inlines[a] + " " + names[c] + " " + crosslines.Length);
                    text.AddRange(Enumerable.Range(0, crosslines.Length).Select(b => Convert.ToString(channels[c](b), CultureInfo.InvariantCulture)));
                }
            }
            File.WriteAllLines(Path.Combine(folder, "index.gdb"), text);
            // Points the exports at this database and at its Mask channel.
            CSYS.SetString("SEGY_USER_CONFIG", "INDEX_GDB_STRING", Path.Combine(folder, "index.gdb"));
            CSYS.SetString("SEGY_USER_CONFIG", "INDEX_GDB_MASK_CHANNEL_STRING", "Mask");
            return segy;
        }

        /// <summary>
        /// Inline 12 and crossline 34 give 12.34.
        /// </summary>
        public static double X(int inline, int crossline) { return inline + crossline / 100.0; }

        /// <summary>
        /// Turns 3D windowing on and stores the six bounds under names such as
        /// SEGY_INLINE_WINDOW_START_INT, written as invariant text.
        /// </summary>
        public static void Window3D(int inlineStart, int inlineEnd, int inlineSkip, int crosslineStart, int crosslineEnd, int crosslineSkip)
        {
            CSYS.SetString("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT", "1");
            int[] values = { inlineStart, inlineEnd, inlineSkip, crosslineStart, crosslineEnd, crosslineSkip };
            string[] names = { "INLINE_WINDOW_START", "INLINE_WINDOW_END", "INLINE_WINDOW_SKIP", "CROSSLINE_WINDOW_START", "CROSSLINE_WINDOW_END", "CROSSLINE_WINDOW_SKIP" };
            for (int i = 0; i < names.Length; i++)
            {
                CSYS.SetString("SEGY_USER_SELECTION", "SEGY_" + names[i] + "_INT", values[i].ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Runs the example's Main; returns its exit code and what it wrote to standard error.
        /// </summary>
        public static Tuple<int, string> RunExample(params string[] args)
        {
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            // Console.Error is process-wide, so the original writer is put back in finally even
            // when Main throws.
            Console.SetError(captured);
            try
            {
                // Main runs before captured is read, because arguments are evaluated left to
                // right, so the text includes everything Main wrote.
                return Tuple.Create(Ixritra.Segy.GX.Example.Program.Main(args), captured.ToString());
            }
            finally
            {
                Console.SetError(error);
            }
        }

        public static List<string> Lines(string database)
        {
            using (GeoEngine.Core.GXNet.CDB db = GeoEngine.Core.GXNet.CDB.OpenReadOnly(database, "SUPER", ""))
            using (CLST list = CLST.Create(128))
            {
                // Collects the names of the listed line symbols in list order.
                db.SymbLST(list, 1);
                List<string> names = new List<string>();
                for (int i = 0; i < list.iSize(); i++)
                {
                    string name = "";
                    int symbol = 0;
                    list.GtSymbItem(i, ref name, ref symbol);
                    names.Add(name);
                }
                return names;
            }
        }

        /// <summary>
        /// A channel's values on a line, rows after one another.
        /// </summary>
        public static double[] Channel(string database, string line, string channel)
        {
            using (GeoEngine.Core.GXNet.CDB db = GeoEngine.Core.GXNet.CDB.OpenReadOnly(database, "SUPER", ""))
            {
                GeoEngine.Core.GXNet.CVV vv = GeoEngine.Core.GXNet.CVV.CreateExt(5, 0);
                db.GetChanVV(db.FindSymb(line, 1), db.FindChan(channel), vv);
                // The channel is copied into a VV, then into a DoubleVector, whose first iLength
                // values are returned.
                DoubleVector values = CGXNETCore.GetDoubleVV(vv, vv.iLength());
                return Enumerable.Range(0, vv.iLength()).Select(i => values[i]).ToArray();
            }
        }

        /// <summary>
        /// The voxel's header lines by keyword, and its values by "x y".
        /// </summary>
        public static Tuple<Dictionary<string, string>, Dictionary<string, float[]>> ReadVoxel(string path)
        {
            Dictionary<string, string> header = new Dictionary<string, string>();
            Dictionary<string, float[]> columns = new Dictionary<string, float[]>();
            // Lines starting with # are skipped. A line whose first field begins with a letter is
            // a header keyword, with the rest of the line as its value. Any other line is keyed by
            // its first two fields, with the remaining fields parsed as invariant floats, so "1 2
            // 0.5 0.75" gives key "1 2" and values 0.5 and 0.75.
            foreach (string line in File.ReadLines(path).Where(l => !l.StartsWith("#")))
            {
                string[] fields = line.Split(' ');
                if (char.IsLetter(fields[0][0]))
                {
                    header[fields[0]] = line.Substring(fields[0].Length).Trim();
                }
                else
                {
                    columns[fields[0] + " " + fields[1]] = fields.Skip(2).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                }
            }
            return Tuple.Create(header, columns);
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches child controls at any depth, and Single throws unless exactly one control
            // has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Writes the low size bytes of value, most significant byte first when bigEndian is set.
        /// So 2000 in 2 bytes becomes 0x07 then 0xD0, and the little-endian order reverses them.
        /// Negative values keep their two's-complement bytes, since shifting a long carries the
        /// sign.
        /// </summary>
        private static void Put(byte[] bytes, int offset, long value, int size, bool bigEndian)
        {
            for (int i = 0; i < size; i++)
            {
                bytes[offset + (bigEndian ? i : size - 1 - i)] = (byte)(value >> (8 * (size - 1 - i)));
            }
        }

        /// <summary>
        /// Builds the IBM pattern: a sign bit, a base-16 exponent biased by 64, and a 24-bit
        /// fraction normalised into [1/16, 1). For 1.25 the first loop divides once, giving
        /// 0.078125 with exponent 65. Since 0.078125 * 2^24 = 0x140000, the result is 0x41140000.
        /// </summary>
        private static uint ToIbm(float value)
        {
            double fraction = Math.Abs(value);
            int exponent = 64;
            while (fraction >= 1)
            {
                fraction /= 16;
                exponent++;
            }
            while (fraction > 0 && fraction < 1.0 / 16)
            {
                fraction *= 16;
                exponent--;
            }
            // Zero skips both loops and returns 0. For other values the fraction is truncated to
            // 24 bits.
            return value == 0 ? 0 : (value < 0 ? 0x80000000u : 0) | (uint)exponent << 24 | (uint)(fraction * 16777216);
        }
    }
}
