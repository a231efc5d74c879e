/*
 * STAND-IN for the host program's extended API (GeoEngine.Core.GXNetX, Ixritra.Desktop.GXNet,
 * Ixritra.Desktop.GXNetX), which can't be had here; only the members that the plug-in calls:
 * - CDB and CVV extend the GXNet ones with creating, writing and committing a database.
 * - CVA: a matrix of values, one row per trace.
 * - CPG: a 3D pager of floats; CVOX.GeneratePG writes it as a plain-text voxel (format below
 *   and in README), with the cell geometry and the projection text from CIPJ.
 * - CVVU.BinarySearch: index is where the value is or would go; found equals index only on an
 *   exact match.
 */
namespace GeoEngine.Core.GXNetX
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using GeoEngine.Core.GXNet;

    public class CERROR : Exception
    {
        public CERROR(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A session with the host; the VV views need none of it.
    /// </summary>
    public abstract class CGXNETCore : IDisposable
    {
        public static FloatVector GetFloatVV(GeoEngine.Core.GXNet.CVV vv, int length)
        {
            return new FloatVector(vv);
        }

        public static IntVector GetIntVV(GeoEngine.Core.GXNet.CVV vv, int length)
        {
            return new IntVector(vv);
        }

        public static DoubleVector GetDoubleVV(GeoEngine.Core.GXNet.CVV vv, int length)
        {
            return new DoubleVector(vv);
        }

        public void Dispose()
        {
        }
    }

    public static class CSYS
    {
        public static void Progress(CGXNETCore gx, int on)
        {
            GeoEngine.Core.GXNet.CSYS.Progress(on);
        }

        public static void ProgName(CGXNETCore gx, string name, int reset)
        {
            GeoEngine.Core.GXNet.CSYS.ProgName(name, reset);
        }

        public static int iCheckStop(CGXNETCore gx)
        {
            return GeoEngine.Core.GXNet.CSYS.iCheckStop();
        }
    }

    public class CVV : GeoEngine.Core.GXNet.CVV
    {
        private CVV(int type, int length)
            : base(type, length)
        {
        }

        public static CVV CreateExt(CGXNETCore gx, int type, int length)
        {
            return new CVV(type, length);
        }
    }

    /// <summary>
    /// Rows of equal length.
    /// </summary>
    public class CVA : IDisposable
    {
        private readonly int type;
        private readonly int columns;
        private readonly double[] data;

        private CVA(int type, int rows, int columns)
        {
            this.type = type;
            this.columns = columns;
            data = new double[rows * columns];
        }

        public static CVA CreateExt(CGXNETCore gx, int type, int rows, int columns)
        {
            return new CVA(type, rows, columns);
        }

        /// <summary>
        /// Copies the VV into row from column on, as far as the row reaches.
        /// </summary>
        public void SetVV(int row, int column, GeoEngine.Core.GXNet.CVV vv)
        {
            for (int i = 0; i < vv.data.Length && column + i < columns; i++)
            {
                data[row * columns + column + i] = GeoEngine.Core.GXNet.CVV.Cast(type, vv.data[i]);
            }
        }

        public void Dispose()
        {
        }

        internal void PutInto(GeoEngine.Core.GXNet.CDB db, int line, int channel)
        {
            db.PutValues(line, channel, data, columns);
        }
    }

    public class CDB : GeoEngine.Core.GXNet.CDB
    {
        private CDB(string fileName, bool readOnly)
            : base(fileName, readOnly)
        {
        }

        /// <summary>
        /// Creates an empty database file. The sizes and paging are the host's storage tuning; a
        /// text file grows as needed.
        /// </summary>
        public static void CreateComp(CGXNETCore gx, string fileName, int lines, int channels, int symbols, int lineIncrement, int channelIncrement, string user, string password, int pageSize, int compression)
        {
            File.WriteAllText(fileName, FileFormat);
        }

        public static CDB Open(CGXNETCore gx, string fileName, string user, string password)
        {
            return new CDB(fileName, false);
        }

        public static CDB OpenReadOnly(CGXNETCore gx, string fileName, string user, string password)
        {
            return new CDB(fileName, true);
        }

        /// <summary>
        /// For a channel (type 2) category is its data type and components its values per row.
        /// A name that already exists gives the existing symbol.
        /// </summary>
        public int CreateSymbEx(string name, int symbolType, int owner, int category, int components)
        {
            return AddSymbol(name, symbolType, category, components);
        }

        public new void SetLineType(int line, int lineType)
        {
            base.SetLineType(line, lineType);
        }

        public void SetXYZChan(int axis, string channel)
        {
            SetCoordinateChannel(axis, channel);
        }

        public void SetIPJ(int xChannel, int yChannel, CIPJ ipj)
        {
            SetProjection(xChannel, yChannel, ipj.Text);
        }

        public void PutChanVV(int line, int channel, GeoEngine.Core.GXNet.CVV vv)
        {
            PutValues(line, channel, vv.data, 1);
        }

        public void PutChanVA(int line, int channel, CVA va)
        {
            va.PutInto(this, line, channel);
        }

        public new void Commit()
        {
            base.Commit();
        }

        public void Discard()
        {
            Load();
        }
    }

    /// <summary>
    /// A projection: its text and the 3D view that places a voxel.
    /// </summary>
    public class CIPJ : IDisposable
    {
        private string xml = string.Empty;
        private double[] view;

        public static CIPJ Create(CGXNETCore gx)
        {
            return new CIPJ();
        }

        internal string Text
        {
            get
            {
                return view == null ? xml : xml + " VIEW3D " + string.Join(" ", view.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
            }
        }

        public void SetXML(string xml)
        {
            this.xml = xml ?? string.Empty;
        }

        /// <summary>
        /// Origin, rotations in degrees and scales of a 3D view.
        /// </summary>
        public void Set3DView(double x, double y, double z, double rotationX, double rotationY, double rotationZ, double scaleX, double scaleY, double scaleZ)
        {
            view = new[] { x, y, z, rotationX, rotationY, rotationZ, scaleX, scaleY, scaleZ };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Metadata to store with a voxel; the plug-in adds none.
    /// </summary>
    public class CMETA : IDisposable
    {
        public static CMETA Create(CGXNETCore gx)
        {
            return new CMETA();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A 3D pager of floats, nX by nY by nZ.
    /// </summary>
    public class CPG : IDisposable
    {
        internal const float Dummy32 = -1e32f;
        internal readonly int nX;
        internal readonly int nY;
        internal readonly int nZ;
        internal readonly float[] values;

        private CPG(int nZ, int nY, int nX)
        {
            this.nX = nX;
            this.nY = nY;
            this.nZ = nZ;
            values = new float[nX * nY * nZ];
        }

        /// <summary>
        /// type is the host's data type; the plug-in asks for 4, float.
        /// </summary>
        public static CPG Create3D(CGXNETCore gx, int nZ, int nY, int nX, int type)
        {
            return new CPG(nZ, nY, nX);
        }

        public void Dummy()
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Dummy32;
            }
        }

        /// <summary>
        /// Writes the VV down the z column at (x, y) from z on. The plug-in passes 0 for option,
        /// the host's plain write.
        /// </summary>
        public void WriteTrace3D(int x, int y, int z, int option, GeoEngine.Core.GXNet.CVV vv)
        {
            if (x < 0 || x >= nX || y < 0 || y >= nY)
            {
                throw new CERROR("Trace (" + x + ", " + y + ") is outside the " + nX + " x " + nY + " pager.");
            }
            for (int i = 0; i < vv.data.Length && z + i < nZ; i++)
            {
                values[Index(x, y, z + i)] = (float)vv.data[i];
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Where cell (x, y, z) lies in values: z runs fastest, then y.
        /// </summary>
        internal int Index(int x, int y, int z)
        {
            return (x * nY + y) * nZ + z;
        }
    }

    /// <summary>
    /// A voxel file. GeneratePG writes the pager as text:
    ///   SIZE nX nY nZ / ORIGIN x y z / CELL dx dy dz / PROJECTION text (with VIEW3D x y z
    ///   rotations scales when set), then one line for each x, y: "x y v(z=0) ... v(z=nZ-1)".
    /// Dummies are -1E+32.
    /// </summary>
    public class CVOX : IDisposable
    {
        public static CVOX GeneratePG(CGXNETCore gx, string fileName, CPG pg, double originX, double originY, double originZ, double cellX, double cellY, double cellZ, CIPJ ipj, CMETA meta)
        {
            Func<double, string> f = v => v.ToString("R", CultureInfo.InvariantCulture);
            StringBuilder text = new StringBuilder("# Voxel (plain-text stand-in for the host's voxel file)\n");
            text.AppendFormat("SIZE {0} {1} {2}\n", pg.nX, pg.nY, pg.nZ);
            text.AppendFormat("ORIGIN {0} {1} {2}\n", f(originX), f(originY), f(originZ));
            text.AppendFormat("CELL {0} {1} {2}\n", f(cellX), f(cellY), f(cellZ));
            text.Append("PROJECTION ").Append(ipj.Text.Replace('\r', ' ').Replace('\n', ' ')).Append('\n');
            for (int x = 0; x < pg.nX; x++)
            {
                for (int y = 0; y < pg.nY; y++)
                {
                    text.Append(x).Append(' ').Append(y);
                    for (int z = 0; z < pg.nZ; z++)
                    {
                        text.Append(' ').Append(pg.values[pg.Index(x, y, z)].ToString("R", CultureInfo.InvariantCulture));
                    }
                    text.Append('\n');
                }
            }
            File.WriteAllText(fileName, text.ToString());
            return new CVOX();
        }

        public void Dispose()
        {
        }
    }
}

namespace Ixritra.Desktop.GXNet
{
    using GeoEngine.Core.GXNet;

    public static class CVVU
    {
        /// <summary>
        /// Searches a VV sorted in ascending order.
        /// </summary>
        public static void BinarySearch(CVV vv, double value, ref int index, ref int found)
        {
            int low = 0;
            int high = vv.iLength();
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (vv.data[middle] < value)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            index = low;
            found = low < vv.iLength() && vv.data[low] == value ? low : -1;
        }
    }
}

namespace Ixritra.Desktop.GXNetX
{
    using GeoEngine.Core.GXNetX;

    public class CGX_NET : CGXNETCore
    {
        /// <summary>
        /// Opens a session for the named tool; the stand-in keeps no session state.
        /// </summary>
        public CGX_NET(string name, string group, int option1, int option2, int option3)
        {
        }
    }
}
