/*
 * One trace's 240-byte header, decoded into name/value pairs for the fields that a Traces object
 * lists. The pairs follow the TraceHeaderFieldName order whatever order the fields were added in:
 * the database export stores header values into its channels by position, and puts the
 * coordinate scalar, X and Y last, as this enum does.
 */
namespace Ixritra.Segy.Core
{
    using System;
    using System.Collections.Generic;
    using Ixritra.Segy.Utilities;

    public enum TraceHeaderFieldName
    {
        SourceGroupScalar,
        RecGruopLocationX,
        RecGruopLocationY,
        ScalarForCoordinates,
        X,
        Y
    }

    public class TraceHeader
    {
        public const int TotalByteLength = 240;

        /// <summary>
        /// SEG-Y rev 1 positions (1-based bytes): the scalar for all coordinates at 71, the
        /// receiver group position at 81 and 85, and the ensemble (CDP) position at 181 and 185.
        /// </summary>
        internal static readonly Dictionary<TraceHeaderFieldName, FieldProperty> StandardFields = new Dictionary<TraceHeaderFieldName, FieldProperty>
        {
            { TraceHeaderFieldName.SourceGroupScalar, new FieldProperty(71, FieldSize.Int16) },
            { TraceHeaderFieldName.RecGruopLocationX, new FieldProperty(81, FieldSize.Int32) },
            { TraceHeaderFieldName.RecGruopLocationY, new FieldProperty(85, FieldSize.Int32) },
            { TraceHeaderFieldName.ScalarForCoordinates, new FieldProperty(71, FieldSize.Int16) },
            { TraceHeaderFieldName.X, new FieldProperty(181, FieldSize.Int32) },
            { TraceHeaderFieldName.Y, new FieldProperty(185, FieldSize.Int32) }
        };

        private TraceHeader()
        {
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Field name and integer value pairs, in TraceHeaderFieldName order.
        /// </summary>
        public Dictionary<string, object> Properties { get; private set; }

        public static TraceHeader CreateFromTraceHeaderBytes(Traces traces, byte[] traceHeaderBytes, bool isBigEndian)
        {
            TraceHeader header = new TraceHeader();
            foreach (TraceHeaderFieldName name in Enum.GetValues(typeof(TraceHeaderFieldName)))
            {
                FieldProperty field;
                if (traces.Properties.TryGetValue(name.ToString(), out field))
                {
                    header.Properties.Add(name.ToString(), field.ReadInteger(traceHeaderBytes, isBigEndian));
                }
            }
            return header;
        }
    }
}
