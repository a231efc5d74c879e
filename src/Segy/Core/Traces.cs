/*
 * The traces of a SEG-Y file as the exports see them: a 1-based inclusive trace window with its
 * decimation, the trace header fields to read (Properties, by name), and the samples of each
 * trace with their own 0-based inclusive window and decimation. A reader's window starts as the
 * whole file with factor 1.
 */
namespace Ixritra.Segy.Core
{
    using System.Collections.Generic;
    using Ixritra.Segy.Utilities;

    public class Traces
    {
        public Traces()
        {
            Properties = new Dictionary<string, FieldProperty>();
            Samples = new Samples(0, 0);
            DecimationFactor = 1;
        }

        internal Traces(int count, Samples samples)
            : this()
        {
            Samples = samples;
            WindowingStart = 1;
            WindowingEnd = count;
            LoadDefaultProperties();
        }

        public int WindowingStart { get; set; }

        public int WindowingEnd { get; set; }

        public int DecimationFactor { get; set; }

        public Samples Samples { get; private set; }

        /// <summary>
        /// The trace header fields to read, by TraceHeaderFieldName name.
        /// </summary>
        public Dictionary<string, FieldProperty> Properties { get; private set; }

        /// <summary>
        /// Adds every TraceHeaderFieldName field at its standard SEG-Y position.
        /// </summary>
        public void LoadDefaultProperties()
        {
            foreach (KeyValuePair<TraceHeaderFieldName, FieldProperty> field in TraceHeader.StandardFields)
            {
                Properties[field.Key.ToString()] = field.Value;
            }
        }
    }

    public class Samples
    {
        internal Samples(int count, double interval)
        {
            Count = count;
            Interval = interval;
            WindowingStart = 0;
            WindowingEnd = count - 1;
            DecimationFactor = 1;
        }

        /// <summary>
        /// Samples in each trace of the file.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Sample interval in milliseconds.
        /// </summary>
        public double Interval { get; private set; }

        public int WindowingStart { get; set; }

        public int WindowingEnd { get; set; }

        public int DecimationFactor { get; set; }
    }
}
