/*
 * Narrows the lines and crossline columns used for a 3D export, using windowing settings from the
 * SEGY_USER_SELECTION group. CreateLineList gathers candidate line names from an index database.
 * ApplyInlineWindowing cuts that list to the chosen inline range and step. GetMaxColumnIndex then
 * measures the widest crossline span across the remaining lines. Windowing applies only when the
 * enabled flag both exists and is true; otherwise the full list and full channel lengths are used.
 */
namespace Ixritra.Segy.GX.Export
{
    using GeoEngine.Core.GXNet;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Ixritra.Segy.Core;
    using Ixritra.Segy.Utilities;
    using Ixritra.Desktop.GXNet;

    class Segy3DExportHelper
    {
        public SegyReader SegyReader { get; set; }

        public delegate void Trace3D(int inlineIndex, int crosslineIndex, byte[] traceHeader, GeoEngine.Core.GXNetX.CVV trace);


        /// <summary>
        /// Replaces Lines, through the ref parameter, with every inlineSkip-th name from the first
        /// line whose number equals the start inline up to the end inline, inclusive. If no line
        /// matches the start, Lines is left unchanged. Example: names L100 to L110, start 102, end
        /// 106, skip 2: i is 2, the scan stops with endIndex 6, and the result is L102, L104, L106.
        /// inlineSkip must be positive or the copy loop never advances.
        /// </summary>
        public void ApplyInlineWindowing(ref List<string> Lines)
        {
            if (CSYS.iExistInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") != (int)GS.True)
                return;
            else if (CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") != (int)GS.True)
                return;
            int startInline = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_INLINE_WINDOW_START_INT");
            int endInline = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_INLINE_WINDOW_END_INT");
            int inlineSkip = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_INLINE_WINDOW_SKIP_INT");

            List<string> selectedLines = new List<string>();
            for (var i = 0; i < Lines.Count; i++)
            {
                // The line number is the name after its first character, so every name needs an
                // integer there or Parse throws; CreateLineList only returns such names.
                int current = Int32.Parse(Lines[i].Substring(1));


                if (current == startInline)
                {
                    int endIndex = 0;
                    for (var j = i; j < Lines.Count; j++)
                    {
                        // If the end inline is never found, endIndex stops at the last list index
                        // and is then set to the list's count.
                        current = Int32.Parse(Lines[j].Substring(1));
                        endIndex = j;
                        if (current == endInline)
                            break;
                    }

                    if (current != endInline)
                        endIndex = Lines.Count;

                    for (var j = i; j <= endIndex; j = j + inlineSkip)
                    {
                        // Stops the copy when endIndex has been set to Lines.Count, one past the
                        // last element.
                        if (j == Lines.Count) break;

                        selectedLines.Add(Lines[j]);
                    }

                    Lines = selectedLines;
                    return;
                }

            }
        }

        /// <summary>
        /// Lists the database's line symbols and keeps, in list order, those of normal line type
        /// whose name after the first character parses as an integer. Each symbol is locked before
        /// its type is read and unlocked afterwards, whether or not it is kept.
        /// </summary>
        public List<string> CreateLineList(CDB IndexGDB)
        {
            using (CLST symbolList = CLST.Create(128))
            {
                IndexGDB.SymbLST(symbolList, (int)eDB_TYPE.LINE);
                int symbCount = symbolList.iSize();
                string name = "";
                int symbHandle = 0;
                var symbNames = new List<string>();
                for (var i = 0; i < symbCount; i++)
                {
                    symbolList.GtSymbItem(i, ref name, ref symbHandle);
                    IndexGDB.LockSymb(symbHandle, (int)eDB_LOCK.READWRITE, -1);
                    if (IndexGDB.iLineType(symbHandle) == (int)eLINE_TYPE.NORMAL)
                    {
                        int line;
                        if (Int32.TryParse(name.Substring(1), out line))
                            symbNames.Add(name);
                    }

                    IndexGDB.UnLockSymb(symbHandle);
                }

                return symbNames;
            }
        }

        /// <summary>
        /// Returns the largest number of crossline columns any listed line yields, and passes back
        /// the start and exclusive end indices into the CrossLine channel. With windowing on, those
        /// indices come from the last line that passes the start search check; if none passes, the
        /// result stays Int32.MinValue. Without windowing, the start is 0 and the end is the
        /// longest channel length.
        /// </summary>
        public int GetMaxColumnIndex(CDB IndexGDB, List<string> Lines, int CrossLineWindowingSkip, ref int startIndexCrossline, ref int endIndexCrossline)
        {
            int chanH = 0;
            int maxLength = Int32.MinValue;

            if (IndexGDB.iExistChan("CrossLine") == (int)GS.True)
                chanH = IndexGDB.FindChan("CrossLine");

            CVV xlineVV = CVV.CreateExt((int)eVVTYPE.LONG, 0);
            IndexGDB.LockSymb(chanH, (int)eDB_LOCK.READONLY, -1);

            if (CSYS.iExistInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True &&
                CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True)
            {
                int startCrossLine = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_CROSSLINE_WINDOW_START_INT");
                int endCrossLine = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_CROSSLINE_WINDOW_END_INT");

                foreach (string line in Lines)
                {
                    int lineH = IndexGDB.FindSymb(line, (int)eDB_TYPE.LINE);

                    IndexGDB.GetChanVV(lineH, chanH, xlineVV);

                    int found = 1;
                    int index = -1;

                    Ixritra.Desktop.GXNet.CVVU.BinarySearch(xlineVV, startCrossLine, ref index, ref found);
                    if (found == index)
                    {
                        startIndexCrossline = index;
                        Ixritra.Desktop.GXNet.CVVU.BinarySearch(xlineVV, endCrossLine, ref index, ref found);
                        // When the end crossline is not matched the span runs to the channel end;
                        // otherwise index plus one makes the end exclusive.
                        if (found != index)
                            endIndexCrossline = xlineVV.iLength();
                        else
                            endIndexCrossline = index + 1;
                        // Counts the columns taken with the given step; indices 3 to 10 exclusive
                        // with skip 2 visit 3, 5, 7 and 9, giving 4.
                        int current = 0;
                        for (int i = startIndexCrossline; i < endIndexCrossline; i = i + CrossLineWindowingSkip)
                        {
                            current++;
                        }
                        if (current > maxLength)
                            maxLength = current;
                    }
                }
            }
            else
            {
                foreach (string line in Lines)
                {
                    int lineH = IndexGDB.FindSymb(line, (int)eDB_TYPE.LINE);

                    int length = IndexGDB.iGetLength(lineH, chanH);
                    if (length > maxLength)
                        maxLength = length;
                }

                CrossLineWindowingSkip = 1;
                startIndexCrossline = 0;
                endIndexCrossline = maxLength;
            }

            IndexGDB.UnLockSymb(chanH);
            xlineVV.Dispose();
            return maxLength;
        }

    }
}
