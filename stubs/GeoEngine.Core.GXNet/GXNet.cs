/*
 * STAND-IN for the host program's API (GeoEngine.Core.GXNet), which can't be had here. It holds
 * only the members that the plug-in calls, working for real on plain data:
 * - CSYS: the host's settings (groups and names; unset ints read -2147483647, unset reals -1e32),
 *   the interactive flag and the stop flag that the host sets, Abort (throws its message), and a
 *   progress display that only traces.
 * - CVV with live typed views (FloatVector, IntVector, DoubleVector); CLST symbol lists.
 * - CDB: a line database kept as a plain-text file; the format is written at the top of each file
 *   (FileFormat below) and in README.
 * Raw numbers keep the host's meaning: symbol type 1 line, 2 channel; lock 0 read-only,
 * 1 read-write; data type 3 int, 4 float, 5 double; line type 0 normal; GS.True 1.
 */
namespace GeoEngine.Core.GXNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using GeoEngine.Core.GXNetX;

    [AttributeUsage(AttributeTargets.Method)]
    public class CGXAttribute : Attribute
    {
        public CGXAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public enum GS
    {
        True = 1
    }

    public enum eDB_TYPE
    {
        LINE = 1
    }

    public enum eDB_LOCK
    {
        READONLY = 0,
        READWRITE = 1
    }

    public enum eLINE_TYPE
    {
        NORMAL = 0
    }

    public enum eVVTYPE
    {
        LONG = 3
    }

    public static class CSYS
    {
        private static readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static int interactive;

        /// <summary>
        /// Set by the host when the user asks the running work to stop.
        /// </summary>
        public static bool StopRequested { get; set; }

        /// <summary>
        /// The host sets 1 when the user runs the plug-in by hand, 0 for a script.
        /// </summary>
        public static void SetInteractive(int mode)
        {
            interactive = mode;
        }

        public static int iInteractive()
        {
            return interactive;
        }

        public static void SetString(string group, string name, string value)
        {
            lock (settings)
            {
                settings[group + "." + name] = value;
            }
        }

        public static void GtString(string group, string name, ref string value)
        {
            value = Get(group, name) ?? string.Empty;
        }

        public static int iExistInt(string group, string name)
        {
            int value;
            return int.TryParse(Get(group, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? 1 : 0;
        }

        public static int iGetInt(string group, string name)
        {
            int value;
            return int.TryParse(Get(group, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -2147483647;
        }

        public static double rGetReal(string group, string name)
        {
            double value;
            return double.TryParse(Get(group, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : -1e32;
        }

        public static void Abort(string message)
        {
            throw new ApplicationException(message);
        }

        /// <summary>
        /// The stand-in keeps no error stack, so there is nothing to clear.
        /// </summary>
        public static int iClearErrAP()
        {
            return 0;
        }

        public static int iCheckStop()
        {
            return StopRequested ? 1 : 0;
        }

        public static void Progress(int on)
        {
            Trace.WriteLine(on != 0 ? "Progress on" : "Progress off");
        }

        public static void ProgName(string name, int reset)
        {
            Trace.WriteLine("Progress: " + name);
        }

        public static void ProgUpdateL(int done, int total)
        {
            Trace.WriteLine("Progress: " + done + " of " + total);
        }

        private static string Get(string group, string name)
        {
            lock (settings)
            {
                string value;
                return settings.TryGetValue(group + "." + name, out value) ? value : null;
            }
        }
    }

    /// <summary>
    /// A vector of numbers of one data type (3 int, 4 float, 5 double), kept in memory.
    /// </summary>
    public class CVV : IDisposable
    {
        internal double[] data;

        protected CVV(int type, int length)
        {
            Type = type;
            data = new double[Math.Max(0, length)];
        }

        internal int Type { get; private set; }

        public static CVV CreateExt(int type, int length)
        {
            return new CVV(type, length);
        }

        public int iLength()
        {
            return data.Length;
        }

        /// <summary>
        /// Every stand-in VV already lives in memory.
        /// </summary>
        public void MakeMemBased()
        {
        }

        public void FillReal(double value)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Cast(Type, value);
            }
        }

        public void SetReal(int index, double value)
        {
            data[index] = Cast(Type, value);
        }

        public void Dispose()
        {
        }

        internal static double Cast(int type, double value)
        {
            return type == 4 ? (float)value : type == 3 ? Math.Round(value) : value;
        }
    }

    /// <summary>
    /// Live view of a VV's values as T.
    /// </summary>
    public abstract class TypedVector<T>
    {
        private readonly CVV vv;
        private readonly Func<double, T> read;
        private readonly Func<T, double> write;

        internal TypedVector(CVV vv, Func<double, T> read, Func<T, double> write)
        {
            this.vv = vv;
            this.read = read;
            this.write = write;
        }

        public T this[int index]
        {
            get { return read(vv.data[index]); }
            set { vv.data[index] = write(value); }
        }
    }

    public class FloatVector : TypedVector<float>
    {
        internal FloatVector(CVV vv)
            : base(vv, v => (float)v, v => v)
        {
        }
    }

    public class IntVector : TypedVector<int>
    {
        internal IntVector(CVV vv)
            : base(vv, v => (int)v, v => v)
        {
        }
    }

    public class DoubleVector : TypedVector<double>
    {
        internal DoubleVector(CVV vv)
            : base(vv, v => v, v => v)
        {
        }
    }

    /// <summary>
    /// A list of symbol names with their handles.
    /// </summary>
    public class CLST : IDisposable
    {
        internal readonly List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// width is the longest item the host would keep; the stand-in keeps any length.
        /// </summary>
        public static CLST Create(int width)
        {
            return new CLST();
        }

        public int iSize()
        {
            return items.Count;
        }

        public void GtSymbItem(int index, ref string name, ref int symbol)
        {
            name = items[index].Key;
            symbol = items[index].Value;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A line database: lines (symbol type 1) and channels (type 2), with one array of values for
    /// each line and channel. Symbol handles count from 1 in creation order; -1 is no symbol.
    /// Changes stay in memory until Commit writes the file.
    /// </summary>
    public class CDB : IDisposable
    {
        internal const string FileFormat =
            "# Line database (plain-text stand-in for the host's database file).\n" +
            "# CHAN <name> <data type: 3 int, 4 float, 5 double> <values per row>\n" +
            "# LINE <name> <line type: 0 normal>\n" +
            "# XYZ <axis: 0 X, 1 Y, 2 Z> <channel>      IPJ <X channel> <Y channel> <projection text>\n" +
            "# DATA <line> <channel> <rows>, then one text line per row holding its values.\n" +
            "# Dummies: -2147483647 for ints, -1E+32 for reals. Lines starting with # are comments.\n";

        internal const int NoSymbol = -1;

        private readonly string fileName;
        private readonly bool readOnly;
        private List<Symbol> symbols;
        private SortedDictionary<long, double[]> values;
        private SortedDictionary<int, string> coordinateChannels;
        private string projection;

        internal CDB(string fileName, bool readOnly)
        {
            this.fileName = fileName;
            this.readOnly = readOnly;
            Load();
        }

        public static CDB OpenReadOnly(string fileName, string user, string password)
        {
            return new CDB(fileName, true);
        }

        public int iExistChan(string name)
        {
            return FindChan(name) != NoSymbol ? 1 : 0;
        }

        public int FindChan(string name)
        {
            return FindSymb(name, 2);
        }

        public int FindSymb(string name, int symbolType)
        {
            int index = symbols.FindIndex(s => s.Type == symbolType && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? NoSymbol : index + 1;
        }

        /// <summary>
        /// One program uses the stand-in's file at a time, so locks have nothing to guard.
        /// </summary>
        public void LockSymb(int symbol, int mode, int wait)
        {
        }

        public void UnLockSymb(int symbol)
        {
        }

        public void GetChanVV(int line, int channel, GeoEngine.Core.GXNet.CVV vv)
        {
            vv.data = Values(line, channel).Select(v => CVV.Cast(vv.Type, v)).ToArray();
        }

        public int iGetLength(int line, int channel)
        {
            return Values(line, channel).Length / Get(channel, 2).Width;
        }

        public void SymbLST(CLST list, int symbolType)
        {
            list.items.Clear();
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i].Type == symbolType)
                {
                    list.items.Add(new KeyValuePair<string, int>(symbols[i].Name, i + 1));
                }
            }
        }

        public int iLineType(int line)
        {
            return Get(line, 1).LineType;
        }

        public void Dispose()
        {
        }

        internal int AddSymbol(string name, int symbolType, int dataType, int width)
        {
            int existing = FindSymb(name, symbolType);
            if (existing != NoSymbol)
            {
                return existing;
            }
            symbols.Add(new Symbol { Name = name, Type = symbolType, DataType = dataType, Width = Math.Max(1, width) });
            return symbols.Count;
        }

        internal void SetLineType(int line, int lineType)
        {
            Get(line, 1).LineType = lineType;
        }

        internal void SetCoordinateChannel(int axis, string channel)
        {
            coordinateChannels[axis] = channel;
        }

        internal void SetProjection(int xChannel, int yChannel, string text)
        {
            projection = Get(xChannel, 2).Name + " " + Get(yChannel, 2).Name + " " + text.Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Stores rows of width values, converted to the channel's data type.
        /// </summary>
        internal void PutValues(int line, int channel, double[] rowValues, int width)
        {
            Get(line, 1);
            Symbol chan = Get(channel, 2);
            if (width != chan.Width)
            {
                throw new CERROR("Channel " + chan.Name + " holds " + chan.Width + " values per row, not " + width + ".");
            }
            values[Key(line, channel)] = rowValues.Select(v => CVV.Cast(chan.DataType, v)).ToArray();
        }

        internal void Commit()
        {
            if (readOnly)
            {
                throw new CERROR("The database " + fileName + " is open read-only.");
            }
            StringBuilder text = new StringBuilder(FileFormat);
            foreach (Symbol s in symbols)
            {
                text.AppendLine(s.Type == 2 ? string.Format("CHAN {0} {1} {2}", s.Name, s.DataType, s.Width) : string.Format("LINE {0} {1}", s.Name, s.LineType));
            }
            foreach (KeyValuePair<int, string> axis in coordinateChannels)
            {
                text.AppendLine("XYZ " + axis.Key + " " + axis.Value);
            }
            if (projection != null)
            {
                text.AppendLine("IPJ " + projection);
            }
            foreach (KeyValuePair<long, double[]> entry in values)
            {
                Symbol chan = symbols[(int)(entry.Key & 0xFFFFFFFF) - 1];
                text.AppendFormat("DATA {0} {1} {2}", symbols[(int)(entry.Key >> 32) - 1].Name, chan.Name, entry.Value.Length / chan.Width).AppendLine();
                for (int row = 0; row < entry.Value.Length; row += chan.Width)
                {
                    text.AppendLine(string.Join(" ", Enumerable.Range(row, chan.Width).Select(k => Format(chan.DataType, entry.Value[k]))));
                }
            }
            File.WriteAllText(fileName, text.ToString());
        }

        /// <summary>
        /// Reads the file again, dropping every change since the last Commit.
        /// </summary>
        internal void Load()
        {
            symbols = new List<Symbol>();
            values = new SortedDictionary<long, double[]>();
            coordinateChannels = new SortedDictionary<int, string>();
            projection = null;
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                string[] fields = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                switch (fields[0])
                {
                    case "CHAN":
                        AddSymbol(fields[1], 2, int.Parse(fields[2], CultureInfo.InvariantCulture), int.Parse(fields[3], CultureInfo.InvariantCulture));
                        break;
                    case "LINE":
                        SetLineType(AddSymbol(fields[1], 1, 0, 1), int.Parse(fields[2], CultureInfo.InvariantCulture));
                        break;
                    case "XYZ":
                        SetCoordinateChannel(int.Parse(fields[1], CultureInfo.InvariantCulture), fields[2]);
                        break;
                    case "IPJ":
                        projection = line.Substring(4).Trim();
                        break;
                    case "DATA":
                        int chan = FindChan(fields[2]);
                        int width = Get(chan, 2).Width;
                        int count = int.Parse(fields[3], CultureInfo.InvariantCulture) * width;
                        List<double> data = new List<double>();
                        while (data.Count < count && ++i < lines.Length)
                        {
                            data.AddRange(lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)));
                        }
                        if (data.Count != count)
                        {
                            throw new CERROR(fileName + ": DATA " + fields[1] + " " + fields[2] + " needs " + count + " values, found " + data.Count + ".");
                        }
                        PutValues(FindSymb(fields[1], 1), chan, data.ToArray(), width);
                        break;
                    default:
                        throw new CERROR(fileName + ": unknown record \"" + line + "\".");
                }
            }
        }

        private static long Key(int line, int channel)
        {
            return ((long)line << 32) | (uint)channel;
        }

        private static string Format(int dataType, double value)
        {
            return dataType == 3 ? ((long)value).ToString(CultureInfo.InvariantCulture)
                : dataType == 4 ? ((float)value).ToString("R", CultureInfo.InvariantCulture)
                : value.ToString("R", CultureInfo.InvariantCulture);
        }

        private Symbol Get(int symbol, int symbolType)
        {
            if (symbol < 1 || symbol > symbols.Count || symbols[symbol - 1].Type != symbolType)
            {
                throw new CERROR("No " + (symbolType == 1 ? "line" : "channel") + " symbol " + symbol + " in " + fileName + ".");
            }
            return symbols[symbol - 1];
        }

        private double[] Values(int line, int channel)
        {
            Get(line, 1);
            Get(channel, 2);
            double[] data;
            return values.TryGetValue(Key(line, channel), out data) ? data : new double[0];
        }

        private class Symbol
        {
            public string Name;
            public int Type;
            public int DataType;
            public int Width;
            public int LineType;
        }
    }
}
