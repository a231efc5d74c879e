/*
 * Exports a 2D or 3D SEG-Y survey into a compressed GDB, through a dialog that picks the output
 * file and the trace header fields to write. Run reads the 3D layout from an index GDB and shows
 * the dialog when interactive. Execute then validates the dialog, which fills requriedTraceFields
 * and ExportedTraceHeaders, before Export2D or Export3D uses them. Each export creates the GDB
 * lines and channels. Then, line by line, reader threads on a BackgroundWorker fill the shared
 * buffers (the traceHeaderFields VVs and the samplesVA array), and WriteChannelData stores them
 * before the next line reuses them. When GetGDBLinesRequried finds the samples too large for one
 * line, they are spread over several lines; the GDB is committed only if nothing set
 * UserCancledProcess.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Ixritra.GX.Controls;
using GeoEngine.Core.GXNetX;
using Ixritra.Desktop.GXNetX;
using System.Collections.Generic;

using Ixritra.Segy.Core;
using Ixritra.Segy.Core.Exceptions;
using Ixritra.Segy.Navigation;
using Ixritra.Segy.Utilities;
using Ixritra.Segy.Utilities.OMParallel;

using GSYS = GeoEngine.Core.GXNet.CSYS;
using GS = GeoEngine.Core.GXNet.GS;
using eDB_TYPE = GeoEngine.Core.GXNet.eDB_TYPE;
using eDB_LOCK = GeoEngine.Core.GXNet.eDB_LOCK;
using eLINE_TYPE = GeoEngine.Core.GXNet.eLINE_TYPE;
using eVVTYPE = GeoEngine.Core.GXNet.eVVTYPE;
using FloatVector = GeoEngine.Core.GXNet.FloatVector;
using IntVector = GeoEngine.Core.GXNet.IntVector;
using DoubleVector = GeoEngine.Core.GXNet.DoubleVector;

#endregion
namespace Ixritra.Segy.GX.Export
{
    public class IxritraDB : Ixritra.GX.Controls.BaseForm
    {
        private BackgroundWorker backgroundWorker;
        private BackgroundWorkerForm backgroundWorkerForm;
        /// <summary>
        /// Set by Execute when the source trace properties hold an X field; 2D exports without
        /// Navigation then take scaled header coordinates.
        /// </summary>
        private bool CoordinatesInTraceHeader;
        /// <summary>
        /// Step between the crosslines read in 3D; Run forces it to at least 1, which the divisions
        /// and modulo in ReadInlineTraces and backgroundWorker_DoWork3D need.
        /// </summary>
        private int CrossLineWindowingSkip;
        /// <summary>
        /// Exclusive end of the crossline columns read per inline, paired with the inclusive
        /// startIndexCrossline; backgroundWorker_DoWork3D narrows both for each split part and
        /// restores them afterwards.
        /// </summary>
        private int endIndexCrossline;
        /// <summary>
        /// Field definitions the raw trace header bytes are decoded against; rebuilt by each
        /// bValidateDialog call through GetRequriedTraceFields.
        /// </summary>
        private Ixritra.Segy.Core.Traces ExportedTraceHeaders=null;
        private string gdbFileName;
        private GeoEngine.Core.GXNetX.CGXNETCore gxNet;
        private string IndexGDBFileName;
        /// <summary>
        /// 3D inline names after inline windowing, set by Run; each becomes one GDB line, or
        /// InlineSplits lines.
        /// </summary>
        private List<string> Lines;
        private GeoEngine.Core.GXNetX.CDB m_IndexGDB;
        private string MaskChannelName;
        /// <summary>
        /// Largest crossline column count from the index GDB after crossline windowing; sizes the
        /// inline splits and the disk space estimate.
        /// </summary>
        private int MaxCols;
        /// <summary>
        /// Channel names to export, in order. GDB channel creation, CreateVVs and WriteChannelData
        /// all walk this same order, which keeps VVs and channels matched.
        /// </summary>
        private string[] requriedTraceFields;
        /// <summary>
        /// One row per trace slot of the current line, windowedSamplesPerTrace columns wide; stays
        /// null when Samples is not exported, which makes ReadTraceValues skip sample decoding.
        /// </summary>
        private GeoEngine.Core.GXNetX.CVA samplesVA;
        private GeoEngine.Core.GXNetX.CDB segyGDB;
        private int startIndexCrossline;
        /// <summary>
        /// One VV per non-Samples entry of requriedTraceFields, in that order, each as long as the
        /// current line's slot count.
        /// </summary>
        private GeoEngine.Core.GXNetX.CVV[] traceHeaderFields;
        private bool UserCancledProcess;
        /// <summary>
        /// Samples kept per trace after windowing and decimation; for example a window of 10..20
        /// with factor 2 gives 1 + 10 / 2 = 6.
        /// </summary>
        private int windowedSamplesPerTrace;
        /// <summary>
        /// Traces read so far for the current line or part; reader threads add to it with
        /// Interlocked, and it is reset before each line.
        /// </summary>
        private int WorkDone;
        /// <summary>
        /// Positions of the X and Y VVs inside traceHeaderFields, set by CreateVVs.
        /// </summary>
        private int XLocationVVIndex;
        private int YLocationVVIndex;

        private FieldSize datatype;
        /// <summary>
        /// Bytes per sample: the low four bits of the binary header data type.
        /// </summary>
        private int sample_size;
        /// <summary>
        /// Bytes of all samples of one trace, not just the window; with the header length it is
        /// also the trace stride for 2D positions.
        /// </summary>
        private int traceValuesBufferSize;
        /// <summary>
        /// Index GDB X and Y for each slot of the current 3D inline part; used as the 3D trace
        /// coordinates.
        /// </summary>
        private double[] IndexGDB_XPositions;
        private double[] IndexGDB_YPositions;
        /// <summary>
        /// File byte offset of each slot of the current 3D inline part, or -2147483647 for a masked
        /// column; Read3DSegy walks this array.
        /// </summary>
        private long[] TracePositionInFile3D;
        /// <summary>
        /// Number of GDB lines each 3D inline is spread over, from GetGDBLinesRequried(MaxCols).
        /// </summary>
        private int InlineSplits;

        /// <summary>
        /// When set, supplies 2D trace coordinates in place of header or trace-number values.
        /// </summary>
        public Ixritra.Segy.Navigation.INavigation Navigation { get; set; }
        public SegyReader SegyReader { get; set; }

        #region Utitities
        /// <summary>
        /// Creates one channel per entry of requriedTraceFields on the open segyGDB. Samples
        /// becomes an array channel windowedSamplesPerTrace wide, so that field must be set first.
        /// X and Y use type 5 and the others type 4, the same codes CreateVVs gives the matching
        /// VVs, and X and Y are registered as the database's X and Y channels.
        /// </summary>
        public void CreateGDBChannels()
        {
            // Both start at the sentinel so that the projection below is attached only when both X
            // and Y channels were created.
            int X = -2147483647, Y = -2147483647;
            foreach (string TraceHeaderField in requriedTraceFields)
            {
                //create trace field channels
                switch (TraceHeaderField)
                {
                    case "Samples":
                        {
                            segyGDB.CreateSymbEx(TraceHeaderField, 2, 0, 4, windowedSamplesPerTrace);
                            break;
                        }
                    case "X":
                        {
                            X = segyGDB.CreateSymbEx(TraceHeaderField, 2, 0, 5, 1);
                            segyGDB.SetXYZChan(0, TraceHeaderField);
                            break;
                        }
                    case "Y":
                        {
                            Y = segyGDB.CreateSymbEx(TraceHeaderField, 2, 0, 5, 1);
                            segyGDB.SetXYZChan(1, TraceHeaderField);
                            break;
                        }
                    default:
                        {
                            segyGDB.CreateSymbEx(TraceHeaderField, 2, 0, 4, 1);
                            break;
                        }
                }
            }

            // The reader's projection is passed as XML onto the X/Y pair. On a GX error the user
            // may go on without it; answering No throws UserRequestedCancelException.
            if ((X != -2147483647) && (Y != -2147483647))
            {
                try
                {
                    string proj = "";
                    SegyReader.Projection.IGetXML(ref proj);
                    CIPJ temp = CIPJ.Create(gxNet);
                    temp.SetXML(proj);
                    segyGDB.SetIPJ(X, Y, temp);
                }
                catch (CERROR e)
                {
                    if (MessageBox.Show(e.Message, "An Exception was thrown do you want to continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        throw new UserRequestedCancelException();
                    }
                }

            }
        }

        /// <summary>
        /// Creates and opens the 2D output GDB with lines L1 to Llines, then its channels. Row
        /// capacity gets 50 spare rows over the line count, and column capacity 100 over the field
        /// count. windowedSamplesPerTrace is computed here because CreateGDBChannels needs it for
        /// the Samples width.
        /// </summary>
        public void CreateGDB(int lines)
        {
            GeoEngine.Core.GXNetX.CDB.CreateComp(gxNet,
           /* file name */ gdbFileName,
           // dim
           /* rows */       lines + 50,
           /* cols */       requriedTraceFields.Length + 100,
           /* max */        lines + requriedTraceFields.Length + 150,
           /* row inc dim*/ 10,
           /* col inc dim*/ 100,

           "SUPER", "", 4096,
           /* comp mode  */   2);

            segyGDB = GeoEngine.Core.GXNetX.CDB.Open(gxNet, gdbFileName, "SUPER", "");
            windowedSamplesPerTrace = 1 + (SegyReader.Traces.Samples.WindowingEnd - SegyReader.Traces.Samples.WindowingStart) / SegyReader.Traces.Samples.DecimationFactor;

            for (int i = 1; i <= lines; ++i)
            {
                // Each new line symbol is locked only long enough to set its line type.
                int sym = segyGDB.CreateSymbEx("L" + i.ToString(), (int)eDB_TYPE.LINE, 0, 100, 1);
                segyGDB.LockSymb(sym, (int)eDB_LOCK.READWRITE, 0);
                segyGDB.SetLineType(sym, (int)eLINE_TYPE.NORMAL); // set the line type to be normal with time
                segyGDB.UnLockSymb(sym);
            }
            CreateGDBChannels();
        }
        #endregion

        #region Export 2D

        /// <summary>
        /// Splits the windowed 2D traces over GDB lines and fills one line at a time. For each line
        /// the reader threads fill the shared VVs and VA through the background worker, and the
        /// line is written once the progress dialog closes. A cancel discards the GDB and sets
        /// UserCancledProcess, so Execute skips Commit.
        /// </summary>
        public void Export2D()
        {
            DateTime startProcess = DateTime.Now;

            // Counts the traces kept after windowing and decimation; for example traces 1..1000
            // with decimation 2 give 1 + 999 / 2 = 500.
            int NTraces = 1 +(SegyReader.Traces.WindowingEnd - SegyReader.Traces.WindowingStart) / SegyReader.Traces.DecimationFactor;
            int GDBLinesRequried = GetGDBLinesRequried(NTraces);
            CreateGDB(GDBLinesRequried);
            // Integer division: 1000 traces over 3 lines give 333 per line, and the last line
            // takes the 1 left over.
            int tracesPerLine = NTraces / GDBLinesRequried;
            backgroundWorkerForm = new BackgroundWorkerForm();

            int startTrace = SegyReader.Traces.WindowingStart;

            CreateVVs(tracesPerLine);

            backgroundWorkerForm.progressBarMainTask.Minimum = 1;
            backgroundWorkerForm.progressBarMainTask.Maximum = GDBLinesRequried + 1;
            Work2D wa = new Work2D();
            try
            {
                for (int i = 1; i <= GDBLinesRequried; ++i)
                {
                    // left is how many traces remain after line i. The last line takes them too,
                    // so its vectors are rebuilt to that larger length to match the trace count.
                    int left = NTraces - i * tracesPerLine;//if tracesPerLine is not perfectly divisible by NTraces
                    if (left < 0)//all traces exported
                    {
                        break;
                    }
                    else if (left != 0 && i == GDBLinesRequried)//last line to be created
                    {
                        DeleteVVsAndVA();
                        CreateVVs(tracesPerLine + left);
                        tracesPerLine += left;
                    }
                    backgroundWorkerForm.labelMainTask.Text = "2D SEG-Y to GDB Export";
                    backgroundWorkerForm.progressBarMainTask.Value = i;
                    backgroundWorkerForm.labelSubTask.Text = "Reading data";
                    backgroundWorker = backgroundWorkerForm.BackgroundWorker;
                    backgroundWorker.WorkerReportsProgress = true;
                    backgroundWorker.WorkerSupportsCancellation = true;
                    backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                    wa.startTrace = startTrace;
                    // The range is inclusive and counted in input traces, so it spans
                    // tracesPerLine times the decimation factor; start 1, 333 traces and factor 2
                    // give end 666, and the next line starts at 667.
                    wa.endTrace = wa.startTrace + tracesPerLine * SegyReader.Traces.DecimationFactor - 1;
                    WorkDone = 0;//maintains the work done
                    backgroundWorker.RunWorkerAsync(wa);
                    // ShowDialog blocks until the worker finishes or the user cancels; a worker
                    // exception is then rethrown with its original stack through
                    // ExceptionDispatchInfo.
                    backgroundWorkerForm.ShowDialog();
                    if (backgroundWorkerForm.Error != null)
                    {
                        ExceptionDispatchInfo.Capture(backgroundWorkerForm.Error).Throw();
                    }

                    if (backgroundWorker.CancellationPending == false)
                    {
                        startTrace = wa.endTrace + 1;
                        int lineSymbol = segyGDB.FindSymb("L" + i.ToString(), (int)eDB_TYPE.LINE);
                        segyGDB.LockSymb(lineSymbol, (int)eDB_LOCK.READWRITE, -1);
                        // Written only after every reader thread has finished, because
                        // WriteChannelData reads the shared VVs and VA that the next line
                        // overwrites.
                        WriteChannelData(lineSymbol);
                        segyGDB.UnLockSymb(lineSymbol);
                    }
                    else
                    {
                        throw new UserRequestedCancelException();
                    }
                }
            }
            catch (UserRequestedCancelException e)
            {
                segyGDB.Discard();
                System.Diagnostics.Trace.TraceInformation(e.Message);
                UserCancledProcess = true;
            }
            finally
            {
                // Resets the GX progress display whether the export ended normally, by cancel or
                // by error.
                GSYS.Progress(0);
                DateTime endProcess = DateTime.Now;
                System.Diagnostics.Trace.TraceInformation("2D SEG-Y to GDB export completed in {0} seconds", (endProcess - startProcess).TotalSeconds);
            }
        }

        /// <summary>
        /// Counts the GDB lines needed so that no line holds more than 16384*16384 bytes of
        /// samples. Bytes per sample times windowed samples times nTraces is divided by that limit,
        /// plus one. For example, 100000 traces of 2001 four-byte samples make 800400000 bytes;
        /// divided by 268435456 that is 2, so 3 lines. Export2D passes the trace count;
        /// Create3DSegyGDB passes one inline's column count.
        /// </summary>
        public int GetGDBLinesRequried(int nTraces)
        {
            ulong type=(ulong)this.SegyReader.BinaryHeader.DataTypeSize & 15U;
            ulong samples = (ulong)((SegyReader.Traces.Samples.WindowingEnd - SegyReader.Traces.Samples.WindowingStart) / SegyReader.Traces.Samples.DecimationFactor)+1;
            ulong total = (ulong)nTraces * type * samples;
            return (int)(total / ((ulong)(16384*16384)) + 1);
        }

        /// <summary>
        /// Per-thread body that For&lt;long&gt; runs over TracePositionInFile3D. Each thread owns a
        /// samples VV and a FileStream, and walks slots i from startIndex by increment, while j
        /// from ThreadID picks the row. The TraceIndex passed is the sentinel, because in 3D the
        /// coordinates come from IndexGDB_XPositions by row instead.
        /// </summary>
        public void Read3DSegy(int startIndex, int endIndex, int increment, int ThreadID, object[] arguments)
        {
            CVV samplesVV = null;
            FloatVector samplesVector = null;
            int finished = 0; //Number of trace read, used to show progress

            BackgroundWorkerForm.ProgressInfo info = new BackgroundWorkerForm.ProgressInfo();
            info.TaskType = BackgroundWorkerForm.ProgressInfo.ProgressType.SubTask;

            // GX objects are created one thread at a time under the gxNet lock; only the reading
            // itself runs in parallel.
            lock (gxNet)
            {
                try
                {
                    samplesVV = CVV.CreateExt(gxNet, 4, windowedSamplesPerTrace);
                    samplesVV.MakeMemBased();
                    samplesVector = CGXNETCore.GetFloatVV(samplesVV, windowedSamplesPerTrace);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("IxritraDB::Read2DSegy{0}", e.Message);
                    throw;
                }
            }

            try
            {
                using (FileStream segyStream = new FileStream(SegyReader.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Cancellation is polled before each trace; setting UserCancledProcess makes
                    // Execute skip Commit.
                    for (int i = startIndex, j = ThreadID; i < endIndex; i += increment, j += increment)
                    {
                        if (backgroundWorker.CancellationPending)
                        {
                            UserCancledProcess = true;
                            break;
                        }

                        ReadTraceValues(segyStream, TracePositionInFile3D[i], -2147483647, j, samplesVV, samplesVector);

                        finished++;
                        //Report progress percentages
                        if (finished % 5 == 0)
                        {
                            Interlocked.Add(ref WorkDone, finished);
                            backgroundWorker.ReportProgress(WorkDone * 100 / endIndex, info);
                            finished = 0;
                        }
                    }//traces
                }
            }
            catch
            {
                // The loop passes the error on to the progress window and the export.
                throw;
            }
            finally
            {
                // Disposed in finally, so each thread releases its VV whether it ends normally, by
                // cancel or by an exception.
                if (samplesVV != null)
                {
                    samplesVV.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the trace at byte offset pos into row index of the shared buffers. The header is
        /// decoded against ExportedTraceHeaders and passed to UpdateTraceHeaderFieldsVVs. When
        /// samples are exported, the whole sample block is read, and the windowed, decimated
        /// samples go through samplesVector into samplesVV, which is copied into samplesVA. A short
        /// read raises InvalidFileException, which is only logged, so that row's samples are not
        /// stored.
        /// </summary>
        private void ReadTraceValues(FileStream segyStream, long pos, int TraceIndex, int index, CVV samplesVV, FloatVector samplesVector)
        {
            try
            {
                // A position of -2147483647 marks no trace: the header VVs keep their -1e+32 fill
                // and the samples row is filled with -1e+32.
                if (pos != -2147483647)
                {
                    segyStream.Seek(pos, SeekOrigin.Begin);

                    byte[] traceHeader = new byte[Ixritra.Segy.Core.TraceHeader.TotalByteLength];
                    if (segyStream.Read(traceHeader, 0, Ixritra.Segy.Core.TraceHeader.TotalByteLength) != Ixritra.Segy.Core.TraceHeader.TotalByteLength)
                    {
                        throw new Ixritra.Segy.Core.Exceptions.InvalidFileException("File too short.");
                    }

                    Ixritra.Segy.Core.TraceHeader th = Ixritra.Segy.Core.TraceHeader.CreateFromTraceHeaderBytes(ExportedTraceHeaders, traceHeader, SegyReader.isBigEndian);
                    UpdateTraceHeaderFieldsVVs(TraceIndex, index, th);

                    if (samplesVA != null)
                    {
                        byte[] traceBytes = new byte[traceValuesBufferSize];
                        if (segyStream.Read(traceBytes, 0, traceValuesBufferSize) != traceValuesBufferSize)
                        {
                            throw new Ixritra.Segy.Core.Exceptions.InvalidFileException("File too short.");
                        }

                        //first of all decode the buffer if segy file is in BigEndian
                        if (SegyReader.isBigEndian)
                        {
                            // Only the byte range from WindowingStart*size to WindowingEnd*size is
                            // swapped, since only that range is read below.
                            BitUtils.MakeBufferLittleEndian(ref traceBytes, datatype, SegyReader.Traces.Samples.WindowingStart * sample_size, SegyReader.Traces.Samples.WindowingEnd * sample_size);
                        }

                        int bufferindex = 0;
                        // For example, window 10..20, factor 2 and 4-byte samples step ind through
                        // 40, 48, ..., 80, giving 6 samples, which matches
                        // windowedSamplesPerTrace.
                        for (int ind = SegyReader.Traces.Samples.WindowingStart * sample_size; ind <= SegyReader.Traces.Samples.WindowingEnd * sample_size; ind += SegyReader.Traces.Samples.DecimationFactor * sample_size)
                        {
                            float sampleValue = FieldProperty.FloatBitConvert(datatype, traceBytes, ind);
                            samplesVector[bufferindex++] = sampleValue;
                        }
                    }
                }
                else
                {
                    if (samplesVA != null)
                    {
                        samplesVV.FillReal(-1e+32);
                    }
                }

                if (samplesVA != null)
                {
                    // samplesVA is shared by all reader threads, so row copies are made one at a
                    // time.
                    lock (samplesVA)
                    {
                        samplesVA.SetVV(index, 0, samplesVV);
                    }
                }
            }
            catch (InvalidFileException e)
            {
                Trace.TraceWarning(e.Message);
            }
        }

        /// <summary>
        /// 2D per-thread body that For&lt;int&gt; runs over the inclusive trace range of one GDB
        /// line; arguments[0] is the decimation factor. The first trace is startIndex + (factor -
        /// 1) * ThreadID, then it jumps ProcessorCount * factor traces, while j starts at ThreadID
        /// and steps by increment to choose the row. For example, startIndex 5, ThreadID 2 and
        /// factor 3 start at trace 9.
        /// </summary>
        public void Read2DSegy(int startIndex, int endIndex, int increment, int ThreadID, object[] arguments)
        {
            Trace.TraceInformation("Read2DSegy Thread:{0} Start:{1} End:{2} Inc={3}",ThreadID,startIndex,endIndex,increment);
            CVV samplesVV = null;
            FloatVector samplesVector = null;
            int finished = 0; //Number of trace read, used to show progress

            BackgroundWorkerForm.ProgressInfo info = new BackgroundWorkerForm.ProgressInfo();
            info.TaskType = BackgroundWorkerForm.ProgressInfo.ProgressType.SubTask;

            int TracesToProccess = (int)arguments[0];
            int ThreadStartTraceIndex = startIndex + (TracesToProccess - 1) * ThreadID;
            int TracesJump = MPBase<int>.ProcessorCount * TracesToProccess;

            lock (gxNet)
            {
                try
                {
                    // Each thread owns this samples VV and, below, its own FileStream, as in
                    // Read3DSegy.
                    samplesVV = CVV.CreateExt(gxNet, 4, windowedSamplesPerTrace);
                    samplesVV.MakeMemBased();
                    samplesVector = CGXNETCore.GetFloatVV(samplesVV, windowedSamplesPerTrace);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("IxritraDB::Read2DSegy{0}", e.Message);
                    throw;
                }
            }

            try
            {
                using (FileStream segyStream = new FileStream(SegyReader.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    for (int i = ThreadStartTraceIndex, j = ThreadID; i <= endIndex; i += TracesJump, j += increment)
                    {
                        if (backgroundWorker.CancellationPending)
                        {
                            UserCancledProcess = true;
                            break;
                        }

                        // Traces are 1-based and of equal length (header plus full sample block)
                        // after FirstTraceBytePosition, so trace 3 lies two trace lengths past the
                        // first; the long cast keeps the product from overflowing int.
                        long pos = SegyReader.FirstTraceBytePosition + (i - 1) * ((long)Ixritra.Segy.Core.TraceHeader.TotalByteLength + traceValuesBufferSize);
                        ReadTraceValues(segyStream, pos, i, j, samplesVV, samplesVector);


                        finished++;
                        //Report progress percentages
                        if (finished % 5 == 0)
                        {
                            Interlocked.Add(ref WorkDone, finished);
                            backgroundWorker.ReportProgress(WorkDone * 100 / endIndex, info);
                            finished = 0;
                        }
                    }//traces
                }
            }
            catch
            {
                // The loop passes the error on to the progress window and the export.
                throw;
            }
            finally
            {
                if (samplesVV != null)
                {
                    samplesVV.Dispose();
                }
            }
        }

        /// <summary>
        /// Worker body for one 2D line. It runs Read2DSegy in parallel over the Work2D range,
        /// passing the decimation factor, and returns only when every thread is done, so Export2D
        /// can then write the line.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = new object[] { SegyReader.Traces.DecimationFactor };
            Work2D arg = (Work2D)e.Argument;
            For<int>.InterleavedTaskRequringThreadID taskPart = new For<int>.InterleavedTaskRequringThreadID(Read2DSegy);
            For<int> handle = new For<int>();
            handle.Run(arg.startTrace, arg.endTrace, args, taskPart);
            handle.WaitComplete();
        }



        #endregion

        #region Export 3D
        /// <summary>
        /// Worker body for the whole 3D export. For each inline and each split part it narrows the
        /// crossline window fields and loads that part with ReadInlineTraces, which also rebuilds
        /// the VVs and VA. It then reads the traces in parallel with Read3DSegy and writes them to
        /// the matching GDB line. Cancellation is checked only after a whole inline.
        /// </summary>
        private void backgroundWorker_DoWork3D(object sender, DoWorkEventArgs e)
        {
            BackgroundWorkerForm.ProgressInfo info = new BackgroundWorkerForm.ProgressInfo();
            info.TaskType = BackgroundWorkerForm.ProgressInfo.ProgressType.MainTask;

            int label = 0;
            // A split inline is read and written a part at a time, each part a share of the
            // windowed crosslines on the line created for it, line_s.
            int startCrossline = startIndexCrossline, endCrossline = endIndexCrossline;
            // Crosslines per part, rounded up, then times the skip to get columns. For example,
            // MaxCols 1000, 3 splits and skip 2 give (1000 + 2) / 3 * 2 = 668, so part 1 spans
            // columns start+668 to start+1336, capped at the window end.
            int partSpan = (MaxCols + InlineSplits - 1) / InlineSplits * CrossLineWindowingSkip;

            foreach (string Line in Lines)
            {
                for (int s = 0; s < InlineSplits; s++)
                {
                    startIndexCrossline = startCrossline + s * partSpan;
                    endIndexCrossline = Math.Min(endCrossline, startIndexCrossline + partSpan);
                    ReadInlineTraces(Line);
                    // Part names match those Create3DSegyGDB made: Line_s when split, otherwise
                    // the inline name itself.
                    string lineName = InlineSplits > 1 ? string.Format("{0}_{1}", Line, s) : Line;
                    WorkDone = 0;

                    // Leaves one core free, with at least one reader thread.
                    MPBase<long>.ProcessorCount = Math.Max(1, Environment.ProcessorCount-1);
                    For<long>.InterleavedTaskRequringThreadID taskPart = new For<long>.InterleavedTaskRequringThreadID(Read3DSegy);
                    For<long> handle = new For<long>();
                    handle.Run(TracePositionInFile3D, null, taskPart);
                    handle.WaitComplete();

                    int lineSymbol = segyGDB.FindSymb(lineName, (int)eDB_TYPE.LINE);
                    WriteChannelData(lineSymbol);
                }
                label++;
                info.TaskLabel = string.Format("Reading line {0} of {1}. ", label, Lines.Count);
                backgroundWorker.ReportProgress(label, info);
                if (backgroundWorker.CancellationPending)
                {
                    UserCancledProcess = true;
                    break;
                }
            }
            // Restores the full crossline window that Run set.
            startIndexCrossline = startCrossline;
            endIndexCrossline = endCrossline;
        }

        /// <summary>
        /// Allocates the per-line buffers for TracesPerLine slots: samplesVA for Samples and one VV
        /// for each other field, in requriedTraceFields order. Each VV is filled with -1e+32, so
        /// any slot that no thread writes keeps that value. X and Y get type 5 like their channels,
        /// the rest type 4.
        /// </summary>
        private void CreateVVs(int TracesPerLine)
        {
            int RequiredVVs = requriedTraceFields.Length;
            foreach (string TraceField in requriedTraceFields)
            {
                if (TraceField == "Samples")
                {
                    RequiredVVs--;  //Samples will be stored as CVA
                }
            }

            traceHeaderFields = new CVV[RequiredVVs];
            int vvind = 0;
            Trace.TraceInformation("Creating VVs with length:{0}", TracesPerLine);
            foreach (string TraceField in requriedTraceFields)
            {
                switch (TraceField)
                {
                    case "Samples":
                        {
                            samplesVA = CVA.CreateExt(gxNet, 4, TracesPerLine, windowedSamplesPerTrace);
                            Trace.TraceInformation("VA[{0},{1}] created", TracesPerLine, windowedSamplesPerTrace);
                            break;
                        }
                    case "X":
                        {
                            traceHeaderFields[vvind] = CVV.CreateExt(gxNet, 5, TracesPerLine);
                            traceHeaderFields[vvind].MakeMemBased();
                            traceHeaderFields[vvind].FillReal(-1e+32);
                            XLocationVVIndex = vvind++;
                            break;
                        }
                    case "Y":
                        {
                            traceHeaderFields[vvind] = CVV.CreateExt(gxNet, 5, TracesPerLine);
                            traceHeaderFields[vvind].MakeMemBased();
                            traceHeaderFields[vvind].FillReal(-1e+32);
                            YLocationVVIndex = vvind++;
                            break;
                        }
                    default:
                        {
                            traceHeaderFields[vvind] = CVV.CreateExt(gxNet, 4, TracesPerLine);
                            traceHeaderFields[vvind].MakeMemBased();
                            traceHeaderFields[vvind].FillReal(-1e+32);
                            vvind++;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Disposes the current VA and every non-null header VV.
        /// </summary>
        private void DeleteVVsAndVA()
        {
            if (samplesVA != null)
            {
                samplesVA.Dispose();
            }

            if (traceHeaderFields != null)
            {
                foreach (CVV vv in traceHeaderFields)
                {
                    if (vv != null)
                    {
                        vv.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a memory amount to a block size in steps of 64. memUsed is divided by 1000*1000 and
        /// multiplied by 4; the result then doubles with each doubling range from 4 upward,
        /// reaching 4096 from 128 on. For example, 3000000 gives 12, which lies in 8..16, so 256; a
        /// negative value falls to the last branch and also gives 4096.
        /// </summary>
        private int sizeOfGDB(double memUsed)
        {
            double GB = 1000 * 1000;
            memUsed /= GB;
            memUsed *= 4;
            int requried = 64;// 64 * 64 = 4096 
            if (memUsed >= 0 && memUsed < 4)
            {
                requried = requried * 1;
            }
            else if (memUsed >= 4 && memUsed < 8)
            {
                requried = requried * 2;
            }
            else if (memUsed >= 8 && memUsed < 16)
            {
                requried = requried * 4;
            }
            else if (memUsed >= 16 && memUsed < 32)
            {
                requried = requried * 8;
            }
            else if (memUsed >= 32 && memUsed < 64)
            {
                requried = requried * 16;
            }
            else if (memUsed >= 64 && memUsed < 128)
            {
                requried = requried * 32;
            }
            else if (memUsed >= 128 && memUsed < 256)
            {
                requried = requried * 64;
            }
            else if (memUsed >= 256 && memUsed < 512)
            {
                requried = requried * 64;
            }
            else if (memUsed >= 512 && memUsed < 1024)
            {
                requried = requried * 64;
            }
            else
            {
                requried = requried * 64;
            }
            return requried;
        } 
        #endregion

        #region events
        private void TraceFieldSelection_CheckedChanged(object sender, EventArgs e)
        {
            // All three radio buttons share this handler; only the Select Fields choice enables
            // the list.
            this.listBoxTraceFields.Enabled = this.radioButtonSelectFields.Checked;
        }
        #endregion

        /// <summary>
        /// Writes one decoded header into row VVindex of the header VVs and sets that row's X and
        /// Y. Each property except the mask becomes a float at its index in requriedTraceFields,
        /// when that index lies inside traceHeaderFields. X and Y keys are not stored here but mark
        /// that the header carries coordinates. TraceIndex feeds only Navigation and the default X.
        /// </summary>
        private void UpdateTraceHeaderFieldsVVs(int TraceIndex, int VVindex, Ixritra.Segy.Core.TraceHeader traceHeader)
        {
            int index = 0;
            bool SkipCoordinates = false;

            // A field's value goes into the VV at the field's place in requriedTraceFields, which
            // matches traceHeaderFields there because Samples never comes before a header field;
            // a field that is not required has no VV and is skipped.
            foreach (KeyValuePair<string, object> keyValuePair in traceHeader.Properties)
            {
                index = Array.IndexOf(requriedTraceFields, keyValuePair.Key);
                switch (keyValuePair.Key)
                {
                    case "SEGY_TRACE_MASK":
                        break;
                    case "X":
                    case "GroupCoordinateX":
                    case "Y":
                    case "GroupCoordinateY":
                        {
                            SkipCoordinates = true;
                            break;
                        }
                    case "ScalarForCoordinates":
                    default:
                        {
                            // traceHeaderFields is shared by the reader threads, so writes take
                            // its lock.
                            lock (traceHeaderFields)
                            {
                                float FieldValue = FieldProperty.GetFloatValue(keyValuePair.Value);
                                if (index >= 0 && index < traceHeaderFields.Length)
                                {
                                    traceHeaderFields[index].SetReal(VVindex, FieldValue);
                                }
                            }
                            break;
                        }
                }
            }

            if (SkipCoordinates)
            {


                // In 3D the coordinates come from the index GDB by row, not from the header.
                if (SegyReader.SurveyType == Ixritra.Segy.Core.SurveyType.Survey3D)
                {
                    traceHeaderFields[XLocationVVIndex].SetReal(VVindex, IndexGDB_XPositions[VVindex]);
                    traceHeaderFields[YLocationVVIndex].SetReal(VVindex, IndexGDB_YPositions[VVindex]);
                }
                else
                {
                    // Without Navigation or a header X field, the trace stays at 0,0.
                    Ixritra.Segy.Navigation.CoordinateSystems.Point2D<double> coordinate = new Ixritra.Segy.Navigation.CoordinateSystems.Point2D<double>() { X = 0, Y = 0 };

                    if (this.Navigation != null)
                    {
                        // The out argument replaces the default coordinate whatever the call
                        // returns.
                        this.Navigation.TryPredictTraceCoordinate(TraceIndex, out coordinate);
                    }
                    else if (CoordinatesInTraceHeader)
                    {
                        double ScalarForCoordinates = FieldProperty.GetFloatValue(traceHeader.Properties[Ixritra.Segy.Core.TraceHeaderFieldName.ScalarForCoordinates.ToString()]);
                        // A scalar of 0 counts as 1 and a negative one divides: -100 becomes 0.01,
                        // so a header X of 123456 is stored as 1234.56; a positive scalar
                        // multiplies.
                        ScalarForCoordinates = (ScalarForCoordinates == 0) ? 1 : ScalarForCoordinates;
                        if (ScalarForCoordinates < 0)
                        {
                            ScalarForCoordinates = (-1 / ScalarForCoordinates);
                        }
                        coordinate.X = FieldProperty.GetFloatValue(traceHeader.Properties[Ixritra.Segy.Core.TraceHeaderFieldName.X.ToString()]) * ScalarForCoordinates;
                        coordinate.Y = FieldProperty.GetFloatValue(traceHeader.Properties[Ixritra.Segy.Core.TraceHeaderFieldName.Y.ToString()]) * ScalarForCoordinates;
                    }

                    traceHeaderFields[XLocationVVIndex].SetReal(VVindex, coordinate.X);
                    traceHeaderFields[YLocationVVIndex].SetReal(VVindex, coordinate.Y);
                }
            }
            else
            {
                // This is as a default measure, to put the X and Y as equal the trace number so that it can be localised in GDB.
                if (XLocationVVIndex != YLocationVVIndex)
                {
                    Ixritra.Segy.Navigation.CoordinateSystems.Point2D<double> coordinate = new Ixritra.Segy.Navigation.CoordinateSystems.Point2D<double>() { X = TraceIndex, Y = 0 };

                    // When set, Navigation overrides the trace-number default.
                    if (this.Navigation != null)
                    {
                        this.Navigation.TryPredictTraceCoordinate(TraceIndex, out coordinate);
                    }

                    traceHeaderFields[XLocationVVIndex].SetReal(VVindex, coordinate.X);
                    traceHeaderFields[YLocationVVIndex].SetReal(VVindex, coordinate.Y);
                }

            }
        }

        /// <summary>
        /// Writes the generated CVVs And CVA to the GDB.
        /// </summary>
        /// <param name="LineSymbol">GDB line numer/sn</param>
        private void WriteChannelData(int LineSymbol)
        {
            // tempIndex advances only for non-Samples fields, so it follows traceHeaderFields,
            // which CreateVVs built in the same order. A GX stop request between channels ends the
            // write with UserRequestedCancelException, and each channel is locked read-write only
            // for its put.
            int tempIndex = 0;
            foreach (string TraceHeaderField in requriedTraceFields)
            {
                if (CSYS.iCheckStop(gxNet) == 1)
                {
                    throw new UserRequestedCancelException();
                }

                int TraceHeaderFieldSymbol = segyGDB.FindSymb(TraceHeaderField, 2);

                segyGDB.LockSymb(TraceHeaderFieldSymbol, (int)eDB_LOCK.READWRITE, -1);
                switch (TraceHeaderField)
                {
                    case "Samples":
                        segyGDB.PutChanVA(LineSymbol, TraceHeaderFieldSymbol, samplesVA);
                        break;
                    default:
                        segyGDB.PutChanVV(LineSymbol, TraceHeaderFieldSymbol, traceHeaderFields[tempIndex++]);
                        break;
                }
                segyGDB.UnLockSymb(TraceHeaderFieldSymbol);
            }
        }

        #region Constructors

        public IxritraDB()
        {
            InitializeComponent();
        }

        public IxritraDB(int iGeo)
            : base(iGeo)
        {
            InitializeComponent();
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Ixritra.GX.Controls.PanelControl m_panelButtons;
        private Ixritra.GX.Controls.ButtonControl m_btnOK;
        private Ixritra.GX.Controls.ButtonControl m_btnCancel;
        private Ixritra.GX.Controls.AdvancedButtonControl advancedButtonControl1;
        private Ixritra.GX.Controls.FileEditControl fileEditControlGDB;
        private Ixritra.GX.Controls.LabelControl labelControlGDB;
        private Ixritra.GX.Controls.RadioButtonControl radioButtonSelectFields;
        private Ixritra.GX.Controls.RadioButtonControl radioButtonAll;
        private System.Windows.Forms.ListBox listBoxTraceFields;
        private Ixritra.GX.Controls.RadioButtonControl radioButtonXYSample;
        private Ixritra.GX.Controls.INI ini;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: an output file picker saved in the INI group SEGY_EXPORT_GDB as
        /// GDB_FILE, three radio buttons for the field choice with X,Y and Sample Values checked,
        /// the field list, and OK and Cancel buttons, with OK handled by m_btnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Ixritra.GX.Controls.StringParameter stringParameter1 = new Ixritra.GX.Controls.StringParameter();
            this.fileEditControlGDB = new Ixritra.GX.Controls.FileEditControl();
            this.labelControlGDB = new Ixritra.GX.Controls.LabelControl();
            this.m_panelButtons = new Ixritra.GX.Controls.PanelControl();
            this.advancedButtonControl1 = new Ixritra.GX.Controls.AdvancedButtonControl();
            this.m_btnOK = new Ixritra.GX.Controls.ButtonControl();
            this.m_btnCancel = new Ixritra.GX.Controls.ButtonControl();
            this.radioButtonSelectFields = new Ixritra.GX.Controls.RadioButtonControl();
            this.radioButtonAll = new Ixritra.GX.Controls.RadioButtonControl();
            this.listBoxTraceFields = new System.Windows.Forms.ListBox();
            this.radioButtonXYSample = new Ixritra.GX.Controls.RadioButtonControl();
            this.ini = new Ixritra.GX.Controls.INI(this.components);
            this.m_panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileEditControlGDB
            // 
            this.fileEditControlGDB.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.fileEditControlGDB.ErrorProviderBuddy = this.labelControlGDB;
            this.fileEditControlGDB.FileMustExist = Ixritra.GX.Controls.FileMustExistEnum.No;
            this.fileEditControlGDB.FileOpenSave = Ixritra.GX.Controls.FileOpenSaveEnum.Save;
            this.fileEditControlGDB.Filters = new Ixritra.GX.Controls.Helpers.FileFilters[] {
        (Ixritra.GX.Controls.Helpers.FileFilters)2};
            this.fileEditControlGDB.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.fileEditControlGDB.Location = new System.Drawing.Point(111, 9);
            this.fileEditControlGDB.Name = "fileEditControlGDB";
            this.fileEditControlGDB.Size = new System.Drawing.Size(180, 21);
            this.fileEditControlGDB.TabIndex = 28;
            // 
            // labelControlGDB
            // 
            this.labelControlGDB.BuddyControl = null;
            this.labelControlGDB.Location = new System.Drawing.Point(14, 12);
            this.labelControlGDB.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.labelControlGDB.Name = "labelControlGDB";
            this.labelControlGDB.Size = new System.Drawing.Size(83, 13);
            this.labelControlGDB.TabIndex = 27;
            this.labelControlGDB.Text = "Output GDB File";
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelButtons.Controls.Add(this.advancedButtonControl1);
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.m_btnCancel);
            this.m_panelButtons.Location = new System.Drawing.Point(1, 69);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.Size = new System.Drawing.Size(355, 47);
            this.m_panelButtons.TabIndex = 12;
            // 
            // advancedButtonControl1
            // 
            this.advancedButtonControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.advancedButtonControl1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.advancedButtonControl1.Location = new System.Drawing.Point(14, 12);
            this.advancedButtonControl1.Margin = new System.Windows.Forms.Padding(2, 10, 2, 5);
            this.advancedButtonControl1.MaximumSize = new System.Drawing.Size(76, 23);
            this.advancedButtonControl1.MinimumSize = new System.Drawing.Size(76, 23);
            this.advancedButtonControl1.Name = "advancedButtonControl1";
            this.advancedButtonControl1.Size = new System.Drawing.Size(76, 23);
            this.advancedButtonControl1.TabIndex = 10;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.m_btnOK.Location = new System.Drawing.Point(181, 12);
            this.m_btnOK.Margin = new System.Windows.Forms.Padding(2, 10, 2, 5);
            this.m_btnOK.MaximumSize = new System.Drawing.Size(1000, 23);
            this.m_btnOK.MinimumSize = new System.Drawing.Size(20, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.RealMaximumSize = new System.Drawing.Size(1000, 23);
            this.m_btnOK.RealMinimumSize = new System.Drawing.Size(20, 23);
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 8;
            this.m_btnOK.Text = "&OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(260, 12);
            this.m_btnCancel.Margin = new System.Windows.Forms.Padding(2, 10, 2, 5);
            this.m_btnCancel.MaximumSize = new System.Drawing.Size(1000, 23);
            this.m_btnCancel.MinimumSize = new System.Drawing.Size(20, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.RealMaximumSize = new System.Drawing.Size(1000, 23);
            this.m_btnCancel.RealMinimumSize = new System.Drawing.Size(20, 23);
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 9;
            this.m_btnCancel.Text = "&Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // radioButtonSelectFields
            // 
            this.radioButtonSelectFields.AutoSize = true;
            this.radioButtonSelectFields.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.radioButtonSelectFields.EnumValue = 2;
            this.radioButtonSelectFields.ErrorProviderBuddy = null;
            this.radioButtonSelectFields.Location = new System.Drawing.Point(17, 170);
            this.radioButtonSelectFields.MaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonSelectFields.MinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonSelectFields.Name = "radioButtonSelectFields";
            this.radioButtonSelectFields.RealMaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonSelectFields.RealMinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonSelectFields.Size = new System.Drawing.Size(84, 17);
            this.radioButtonSelectFields.TabIndex = 37;
            this.radioButtonSelectFields.Text = "Select Fields";
            this.radioButtonSelectFields.CheckedChanged += new System.EventHandler(this.TraceFieldSelection_CheckedChanged);
            // 
            // radioButtonAll
            // 
            this.radioButtonAll.AutoSize = true;
            this.radioButtonAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.radioButtonAll.EnumValue = 1;
            this.radioButtonAll.ErrorProviderBuddy = null;
            this.radioButtonAll.Location = new System.Drawing.Point(17, 149);
            this.radioButtonAll.MaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonAll.MinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonAll.Name = "radioButtonAll";
            this.radioButtonAll.RealMaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonAll.RealMinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonAll.Size = new System.Drawing.Size(36, 17);
            this.radioButtonAll.TabIndex = 36;
            this.radioButtonAll.Text = "All";
            this.radioButtonAll.CheckedChanged += new System.EventHandler(this.TraceFieldSelection_CheckedChanged);
            // 
            // listBoxTraceFields
            // 
            this.listBoxTraceFields.FormattingEnabled = true;
            this.listBoxTraceFields.Location = new System.Drawing.Point(17, 192);
            this.listBoxTraceFields.Name = "listBoxTraceFields";
            this.listBoxTraceFields.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxTraceFields.Size = new System.Drawing.Size(253, 147);
            this.listBoxTraceFields.TabIndex = 35;
            // 
            // radioButtonXYSample
            // 
            this.radioButtonXYSample.AutoSize = true;
            this.radioButtonXYSample.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.radioButtonXYSample.Checked = true;
            this.radioButtonXYSample.EnumValue = 0;
            this.radioButtonXYSample.ErrorProviderBuddy = null;
            this.radioButtonXYSample.Location = new System.Drawing.Point(17, 128);
            this.radioButtonXYSample.MaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonXYSample.MinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonXYSample.Name = "radioButtonXYSample";
            this.radioButtonXYSample.RealMaximumSize = new System.Drawing.Size(0, 0);
            this.radioButtonXYSample.RealMinimumSize = new System.Drawing.Size(0, 0);
            this.radioButtonXYSample.Size = new System.Drawing.Size(133, 17);
            this.radioButtonXYSample.TabIndex = 34;
            this.radioButtonXYSample.Text = "X,Y and Sample Values";
            this.radioButtonXYSample.CheckedChanged += new System.EventHandler(this.TraceFieldSelection_CheckedChanged);
            // 
            // ini
            // 
            this.ini.GroupName = "SEGY_EXPORT_GDB";
            this.ini.GSColorParameters = new Ixritra.GX.Controls.GSColorParameter[0];
            this.ini.IntParameters = new Ixritra.GX.Controls.IntParameter[0];
            this.ini.RealParameters = new Ixritra.GX.Controls.RealParameter[0];
            stringParameter1.BuddyControl = this.fileEditControlGDB;
            stringParameter1.DefaultValue = "";
            stringParameter1.HelpDescription = "(none)";
            stringParameter1.Name = "GDB_FILE";
            this.ini.StringParameters = new Ixritra.GX.Controls.StringParameter[] {
        stringParameter1};
            // 
            // IxritraDB
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(355, 370);
            this.Controls.Add(this.radioButtonSelectFields);
            this.Controls.Add(this.radioButtonAll);
            this.Controls.Add(this.listBoxTraceFields);
            this.Controls.Add(this.radioButtonXYSample);
            this.Controls.Add(this.fileEditControlGDB);
            this.Controls.Add(this.labelControlGDB);
            this.Controls.Add(this.m_panelButtons);
            this.HelpTopicID = "segyreader.export_as_ixritra_database_gdb";
            this.Name = "IxritraDB";
            this.Text = "SEG-Y To GDB Export";
            this.m_panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Fills the field list with every TraceHeaderFieldName name and then Samples, so Samples
        /// is always the last item. It then reselects the positions saved by SetExtraToINI. Those
        /// are list positions, so they hold only while the enum keeps its order.
        /// </summary>
        protected override void InitializeForm()
        {
            base.InitializeForm();
            // Starts disabled, matching the default X,Y and Sample Values choice.
            listBoxTraceFields.Enabled = false;
            System.Array TraceHeaderFieldArray = Enum.GetNames(typeof(Ixritra.Segy.Core.TraceHeaderFieldName));
            for (int i = 0; i < TraceHeaderFieldArray.Length; ++i)
            {
                string TraceHeaderFieldString = TraceHeaderFieldArray.GetValue(i).ToString();
                listBoxTraceFields.Items.Add(TraceHeaderFieldString);
            }

            // Now we handle the Samples separately..
            listBoxTraceFields.Items.Add("Samples");



            string selectedIndices = "";
            GSYS.GtString("SEGY_EXPORT_GDB", "SELECTED_TRACE_FIELDS", ref selectedIndices);
            string[] strIndices = selectedIndices.Split(',');

            foreach (string indStr in strIndices)
            {
                int ind = 0;
                // The saved string ends with a comma, so the last piece is empty and TryParse
                // skips it.
                if (Int32.TryParse(indStr, out ind))
                {
                    listBoxTraceFields.SetSelected(ind, true);
                }
            }

        }

        /// <summary>
        /// Validates the base form, checks the output path can be opened for writing, then compares
        /// an estimated GDB size with the free space on its drive. On the way it calls
        /// GetRequriedTraceFields, so requriedTraceFields and ExportedTraceHeaders reflect the
        /// dialog each time validation gets that far; Execute relies on this.
        /// </summary>
        public override bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            bool bValid = true;
            string filepath = "";

            // get the file path
            fileEditControlGDB.GetFilePath(ref filepath);

            // validate the dialog
            if (!base.bValidateDialog(ref strINIError, bUseErrorProvider))
            {
                bValid = false;
            }

            if (bValid)
            {
                // check if we can create the output file (this is checking the disk is writeable too)
                System.IO.FileStream inFile = null;
                try
                {
                    // The probe file is closed and deleted at once; this step tests only whether
                    // the file can be created.
                    inFile = System.IO.File.OpenWrite(filepath);
                    inFile.Close();
                    System.IO.File.Delete(filepath);
                }
                catch (Exception ex)
                {
                    bValid = false;

                    if (bUseErrorProvider)
                    {
                        this.ControlErrorProvider.SetError(fileEditControlGDB, ex.Message);
                    }

                    strINIError += fileEditControlGDB.FormatINIErrorString(ex.Message);
                }
            }
            //check available drive space
            if (bValid)
            {
                // The directory is the text before the last backslash, or the whole path if there
                // is none; only its root drive is used.
                int dirPathTilllastDot = filepath.LastIndexOf("\\");
                string DirectoryPath = dirPathTilllastDot < 0 ? filepath : filepath.Substring(0, dirPathTilllastDot);
                System.IO.DriveInfo DriveOfFileToBeCreated = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(DirectoryPath)));
                ExportedTraceHeaders = new Ixritra.Segy.Core.Traces();
                GetRequriedTraceFields();//ExportedTraceHeaders is also filled with required Traces
                long sizeOfTrace = 0;
                long gdbTraceHeaderSize = 0;
                long totalSize = 0;

                // Estimated bytes: X and Y take 8 each, other header fields 4, and Samples
                // contributes the windowed sample count, later times 4 bytes; decimation is not
                // applied.
                foreach (string traceheader in requriedTraceFields)
                {
                    switch (traceheader)
                    {
                        case "Samples":
                            {
                                sizeOfTrace = (SegyReader.Traces.Samples.WindowingEnd - SegyReader.Traces.Samples.WindowingStart) + 1; //sample per trace
                                break;
                            }
                        case "X":
                        case "Y":
                            {
                                gdbTraceHeaderSize += 8; //each has 8 bytes assigned inGDB
                                break;
                            }
                        default:
                            {
                                gdbTraceHeaderSize += 4;
                                break;
                            }
                    }
                }

                if (SegyReader.SurveyType == Ixritra.Segy.Core.SurveyType.Survey2D)
                {
                    int noTraces = SegyReader.Traces.WindowingEnd - SegyReader.Traces.WindowingStart;
                    // For example, 1000 traces of 2001 samples with only X and Y give 1000 * (8004
                    // + 16) = 8020000 bytes, reported as 7 MB.
                    totalSize = (long)noTraces * ((sizeOfTrace * 4) + gdbTraceHeaderSize);
                }
                else if (SegyReader.SurveyType == Ixritra.Segy.Core.SurveyType.Survey3D)
                {
                    // 3D counts every inline at the full MaxCols width.
                    int noTraces = Lines.Count * MaxCols;
                    totalSize = (long)noTraces * ((sizeOfTrace * 4) + gdbTraceHeaderSize);
                }

                // For a survey type that is neither 2D nor 3D, totalSize stays 0 and this check
                // passes.
                if (DriveOfFileToBeCreated.TotalFreeSpace < totalSize)
                {
                    bValid = false;
                    string ErrorString = String.Format("Not enough space on the dirve to create file. Requried {0} MB available {1} MB",
                        totalSize / 1048576, DriveOfFileToBeCreated.TotalFreeSpace / 1048576);
                    if (bUseErrorProvider)
                    {
                        this.ControlErrorProvider.SetError(fileEditControlGDB, ErrorString);
                    }

                    strINIError += fileEditControlGDB.FormatINIErrorString(ErrorString);
                }
            }
            return bValid;
        }

        /// <summary>
        /// Saves the selected list positions as a comma-separated string with a trailing comma,
        /// such as 0,3,5, for InitializeForm to restore.
        /// </summary>
        private void SetExtraToINI()
        {
            // Store the selected values.. 
            string selectedIndices = "";

            for (int i = 0; i < listBoxTraceFields.Items.Count; ++i)
            {
                if (listBoxTraceFields.GetSelected(i) == true)
                {
                    selectedIndices += i + ",";
                }
            }

            GSYS.SetString("SEGY_EXPORT_GDB", "SELECTED_TRACE_FIELDS", selectedIndices);
        }

        /// <summary>
        /// Entry point. It prepares the form, reads the index GDB settings and layout for 3D, and
        /// shows the dialog only in interactive mode; otherwise it runs with the stored values. It
        /// calls Execute when the result is OK. An exception with an empty message counts as a
        /// cancel, both before and during Execute; any other is rethrown.
        /// </summary>
        [GeoEngine.Core.GXNet.CGXAttribute("")]
        public void Run()
        {

            // default the return value to OK
            DialogResult ret = DialogResult.OK;

            // only if in interactive mode do we show the dialog.. otherwise the ini values will be extracted..
            try
            {
                InitializeForm();

                //We should find minimum and maximum Trace numbers in case of 3D for exportation for calculating required lines
                if (this.SegyReader.SurveyType == Ixritra.Segy.Core.SurveyType.Survey3D)
                {
                    // The 3D layout is read before the dialog because bValidateDialog's size
                    // estimate uses Lines and MaxCols.
                    Segy3DExportHelper exportHelp = new Segy3DExportHelper();

                    IndexGDBFileName = "";
                    GSYS.GtString("SEGY_USER_CONFIG", "INDEX_GDB_STRING", ref IndexGDBFileName);

                    MaskChannelName = "";
                    GSYS.GtString("SEGY_USER_CONFIG", "INDEX_GDB_MASK_CHANNEL_STRING", ref MaskChannelName);
                    CrossLineWindowingSkip = 1;
                    // The crossline skip applies only when 3D windowing is enabled, and values of
                    // 0 or less fall back to 1.
                    if (GSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True)
                    {
                        CrossLineWindowingSkip = GSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_CROSSLINE_WINDOW_SKIP_INT");
                        if (CrossLineWindowingSkip <= 0)
                        {
                            CrossLineWindowingSkip = 1;
                        }
                    }

                    // This read-only handle is separate from m_IndexGDB, which Export3D opens
                    // later on its own GX session; it is disposed once the layout is read.
                    GeoEngine.Core.GXNet.CDB CDBObj = GeoEngine.Core.GXNet.CDB.OpenReadOnly(IndexGDBFileName, "SUPER", "");
                    exportHelp.SegyReader = this.SegyReader;
                    Lines = exportHelp.CreateLineList(CDBObj);

                    exportHelp.ApplyInlineWindowing(ref Lines);

                    // Also sets the crossline window start and end through the ref arguments.
                    MaxCols = exportHelp.GetMaxColumnIndex(CDBObj, Lines, CrossLineWindowingSkip, ref startIndexCrossline, ref endIndexCrossline);

                    CDBObj.Dispose();
                    CDBObj = null;
                }



                if (GSYS.iInteractive() != 0)
                {
                    ret = ShowDialog();
                }
            }
            catch (ApplicationException e)
            {
                if (e.Message.Length > 0)
                {
                    throw e;
                }
                else
                {
                    ret = DialogResult.Cancel;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            // if cancel - then do nothing else
            if (ret == DialogResult.OK)
            {
                try
                {
                    Execute();
                }
                catch (Exception e)
                {
                    // an empty message means the user cancelled
                    if (e.Message.Length > 0)
                    {
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Copies one field entry from source to destination, replacing any existing entry; if the
        /// source lacks the field, the destination is left unchanged.
        /// </summary>
        private void CloneTraceField(Ixritra.Segy.Core.Traces sourceTraces, Ixritra.Segy.Core.Traces desinationTraces, string Field)
        {
            if (sourceTraces.Properties.ContainsKey(Field))
            {
                if (desinationTraces.Properties.ContainsKey(Field))
                {
                    desinationTraces.Properties.Remove(Field);
                }
                desinationTraces.Properties.Add(Field, sourceTraces.Properties[Field]);
            }
        }

        /// <summary>
        /// Builds requriedTraceFields from the radio choice and copies the matching field
        /// definitions into ExportedTraceHeaders, always including the trace mask. X, Y and
        /// ScalarForCoordinates are copied in every mode, since UpdateTraceHeaderFieldsVVs scales
        /// header coordinates with that scalar.
        /// </summary>
        private void GetRequriedTraceFields()
        {
            CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, "SEGY_TRACE_MASK");
            if (radioButtonXYSample.Checked)
            {
                requriedTraceFields = new string[] { "X", "Y", "Samples" };
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.X.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.Y.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.ScalarForCoordinates.ToString());
            }
            else if (radioButtonAll.Checked)
            {
                System.Array TraceHeaderFieldArray = Enum.GetNames(typeof(Ixritra.Segy.Core.TraceHeaderFieldName));
                requriedTraceFields = new string[TraceHeaderFieldArray.Length + 3];//X,Y,Samples extra
                // Defaults are loaded first so that fields the reader lacks still get a
                // definition; the reader's own entries then replace them.
                ExportedTraceHeaders.LoadDefaultProperties();
                for (int ind = 0; ind < TraceHeaderFieldArray.Length; ind++)
                {
                    requriedTraceFields[ind] = TraceHeaderFieldArray.GetValue(ind).ToString();
                    CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldArray.GetValue(ind).ToString());

                }

                requriedTraceFields[requriedTraceFields.Length - 3] = "X";
                requriedTraceFields[requriedTraceFields.Length - 2] = "Y";
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.X.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.Y.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.ScalarForCoordinates.ToString());

                requriedTraceFields[requriedTraceFields.Length - 1] = "Samples";// adding samples to the last
            }
            else
            {
                Traces t = new Traces();
                t.LoadDefaultProperties();

                // Selected fields fill the array in list order, so Samples, the last list item,
                // comes after every header field; X and Y take the last two places.
                requriedTraceFields = new string[listBoxTraceFields.SelectedItems.Count + 2];

                requriedTraceFields[requriedTraceFields.Length - 2] = "X";
                requriedTraceFields[requriedTraceFields.Length - 1] = "Y";
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.X.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.Y.ToString());
                CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, TraceHeaderFieldName.ScalarForCoordinates.ToString());

                int ind, index = 0;
                for (ind = 0; ind < listBoxTraceFields.Items.Count; ind++)
                {
                    if (this.listBoxTraceFields.GetSelected(ind) == true)
                    {
                        string Field = (string)listBoxTraceFields.Items[ind];
                        requriedTraceFields[index++] = Field;

                        // The default definition goes in first, and the reader's replaces it when
                        // present.
                        CloneTraceField(t, ExportedTraceHeaders, Field);
                        CloneTraceField(SegyReader.Traces, ExportedTraceHeaders, Field);
                    }
                }
            }
        }



        // this method should only be called if the current object has been validated by bValidateDialog().  This method will
        // throw error if it fails..
        private void Execute()
        {
            // Running validation here fills requriedTraceFields and ExportedTraceHeaders for the
            // export; on failure the errors go to GSYS.Abort.
            string strErrors = string.Empty;

            // is this a valid dialog
            if (bValidateDialog(ref strErrors, false) == false)
            {
                GSYS.Abort(strErrors);
            }

            try
            {

                datatype = this.SegyReader.BinaryHeader.DataTypeSize;
                // For example, a data type whose low four bits are 4 gives 4-byte samples.
                sample_size = (int)datatype & 15; // lower 4 bits
                // Samples.Count is the full per-trace count, so the buffer covers the whole sample
                // block regardless of the window.
                traceValuesBufferSize = sample_size * SegyReader.Traces.Samples.Count;
                gdbFileName = fileEditControlGDB.CurrentValue();
                gxNet = new Ixritra.Desktop.GXNetX.CGX_NET("SEG-Y GDB", "Export", 0, 0, 0);

                if (SegyReader.Traces.Properties.ContainsKey(Ixritra.Segy.Core.TraceHeaderFieldName.X.ToString()))
                {
                    CoordinatesInTraceHeader = true;
                }

                switch (SegyReader.SurveyType)
                {
                    case Ixritra.Segy.Core.SurveyType.Survey2D:
                        {
                            Export2D();
                            break;
                        }
                    case Ixritra.Segy.Core.SurveyType.Survey3D:
                        {
                            Export3D();
                            break;
                        }
                }

                // Commit runs only when nothing set UserCancledProcess; a cancelled 2D export has
                // already discarded its changes.
                if (UserCancledProcess == false)
                {
                    segyGDB.Commit();
                }

            }
            finally
            {
                // Cleanup runs on success, cancel or error; segyGDB is disposed before the GX
                // session it was opened on.
                if (segyGDB != null)
                {
                    segyGDB.Dispose();
                }
                DeleteVVsAndVA();
                if (m_IndexGDB != null)
                {
                    m_IndexGDB.Dispose();
                }
                if (gxNet != null)
                {
                    gxNet.Dispose();
                }
            }
        }

        private void Export3D()
        {

            DateTime startProcess = DateTime.Now;
            // The 3D run uses a fresh GX session in place of the one Execute created, and the
            // index GDB is opened on it as m_IndexGDB.
            gxNet.Dispose();
            gxNet = new Ixritra.Desktop.GXNetX.CGX_NET("SEGY_3D", "Export", 0, 0, 0);
            m_IndexGDB = GeoEngine.Core.GXNetX.CDB.OpenReadOnly(gxNet, IndexGDBFileName, "SUPER", "");

            Create3DSegyGDB(Lines, MaxCols);

            // The modal progress window below blocks until backgroundWorker_DoWork3D ends or the
            // user cancels.
            backgroundWorkerForm = new BackgroundWorkerForm();
            backgroundWorkerForm.labelMainTask.Text = "Reading line 0 of " + Lines.Count;
            backgroundWorkerForm.labelSubTask.Text = "Reading line.";
            backgroundWorker = backgroundWorkerForm.BackgroundWorker;
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork3D);
            backgroundWorkerForm.progressBarMainTask.Minimum = 1;
            // The main bar counts inlines; the worker reports the inline number as its progress.
            backgroundWorkerForm.progressBarMainTask.Maximum = Lines.Count + 1;
            backgroundWorker.RunWorkerAsync();

            backgroundWorkerForm.ShowDialog();
            if (backgroundWorkerForm.Error != null)
            {
                // A worker exception is rethrown with its original stack.
                ExceptionDispatchInfo.Capture(backgroundWorkerForm.Error).Throw();
            }
            // Cancel closes the window at once, before the worker reaches its own check.
            UserCancledProcess |= backgroundWorker.CancellationPending;
        }

        /// <summary>
        /// Loads one inline part from the index GDB into TracePositionInFile3D and
        /// IndexGDB_X/YPositions, and rebuilds the VVs and VA at that part's slot count. It reads
        /// the mask, PosHigh, PosLow, X and Y channels of the line whole. It then takes every
        /// CrossLineWindowingSkip-th column from startIndexCrossline up to, but not including,
        /// endIndexCrossline. A channel missing from the index GDB leaves its symbol at 0.
        /// </summary>
        public void ReadInlineTraces(string LineName)
        {
            CVV MaskVV = null;
            CVV PosHighVV = null;
            CVV PosLowVV = null;
            CVV XVV = null;
            CVV YVV = null;

            Ixritra.Segy.Utilities.IntegerTypes TraceBytePos = new Segy.Utilities.IntegerTypes();
            IntVector MaskData = null;
            IntVector TraceBytePosHighData = null;
            IntVector TraceBytePosLowData = null;
            DoubleVector XData = null;
            DoubleVector YData = null;

            try
            {
                PosHighVV = CVV.CreateExt(gxNet, (int)eVVTYPE.LONG, 0);
                PosHighVV.MakeMemBased();
                PosLowVV = CVV.CreateExt(gxNet, (int)eVVTYPE.LONG, 0);
                PosLowVV.MakeMemBased();
                MaskVV = CVV.CreateExt(gxNet, (int)eVVTYPE.LONG, 0);
                MaskVV.MakeMemBased();
                XVV = CVV.CreateExt(gxNet, 5, 0);
                XVV.MakeMemBased();
                YVV = CVV.CreateExt(gxNet, 5, 0);
                YVV.MakeMemBased();

                int MaskChannel = 0;
                int PosHighChannel = 0;
                int PosLowChannel = 0;
                int XChannel = 0;
                int YChannel = 0;

                if (m_IndexGDB.iExistChan(MaskChannelName) == (int)GS.True)
                {
                    MaskChannel = m_IndexGDB.FindChan(MaskChannelName);
                }
                if (m_IndexGDB.iExistChan("PosHigh") == (int)GS.True)
                {
                    PosHighChannel = m_IndexGDB.FindChan("PosHigh");
                }
                if (m_IndexGDB.iExistChan("PosLow") == (int)GS.True)
                {
                    PosLowChannel = m_IndexGDB.FindChan("PosLow");
                }
                if (m_IndexGDB.iExistChan("X") == (int)GS.True)
                {
                    XChannel = m_IndexGDB.FindChan("X");
                }
                if (m_IndexGDB.iExistChan("Y") == (int)GS.True)
                {
                    YChannel = m_IndexGDB.FindChan("Y");
                }


                int lineSymbol = m_IndexGDB.FindSymb(LineName, (int)eDB_TYPE.LINE);
                // The line and its channels are locked read-only only while their data is copied,
                // then unlocked in reverse order.
                m_IndexGDB.LockSymb(lineSymbol, (int)eDB_LOCK.READONLY, -1);
                m_IndexGDB.LockSymb(MaskChannel, (int)eDB_LOCK.READONLY, -1);
                m_IndexGDB.LockSymb(PosHighChannel, (int)eDB_LOCK.READONLY, -1);
                m_IndexGDB.LockSymb(PosLowChannel, (int)eDB_LOCK.READONLY, -1);
                m_IndexGDB.LockSymb(XChannel, (int)eDB_LOCK.READONLY, -1);
                m_IndexGDB.LockSymb(YChannel, (int)eDB_LOCK.READONLY, -1);

                m_IndexGDB.GetChanVV(lineSymbol, MaskChannel, MaskVV);
                m_IndexGDB.GetChanVV(lineSymbol, PosHighChannel, PosHighVV);
                m_IndexGDB.GetChanVV(lineSymbol, PosLowChannel, PosLowVV);
                m_IndexGDB.GetChanVV(lineSymbol, XChannel, XVV);
                m_IndexGDB.GetChanVV(lineSymbol, YChannel, YVV);

                m_IndexGDB.UnLockSymb(YChannel);
                m_IndexGDB.UnLockSymb(XChannel);
                m_IndexGDB.UnLockSymb(PosLowChannel);
                m_IndexGDB.UnLockSymb(PosHighChannel);
                m_IndexGDB.UnLockSymb(MaskChannel);
                m_IndexGDB.UnLockSymb(lineSymbol);

                // PosHigh's length sets the column count used for all five vectors.
                int CrossLines = PosHighVV.iLength();

                MaskData = CGXNETCore.GetIntVV(MaskVV, CrossLines);
                TraceBytePosHighData = CGXNETCore.GetIntVV(PosHighVV, CrossLines);
                TraceBytePosLowData = CGXNETCore.GetIntVV(PosLowVV, CrossLines);
                XData = CGXNETCore.GetDoubleVV(XVV, CrossLines);
                YData = CGXNETCore.GetDoubleVV(YVV, CrossLines);


                // The crossline count is rounded up for the skip. For example, 10 crosslines with
                // a skip of 3 give 10 / 3 + 1 = 4 slots.
                // Only the crosslines inside the window are read, so only they get slots.
                int windowedCrossLines = Math.Max(0, Math.Min(endIndexCrossline, CrossLines) - startIndexCrossline);
                int extraLine = (windowedCrossLines % CrossLineWindowingSkip) > 0 ? 1 : 0;
                int sizeSparcedArray = extraLine + windowedCrossLines / CrossLineWindowingSkip;

                DeleteVVsAndVA();
                CreateVVs(sizeSparcedArray);

                TracePositionInFile3D = new long[sizeSparcedArray];
                IndexGDB_XPositions = new double[sizeSparcedArray];
                IndexGDB_YPositions = new double[sizeSparcedArray];
                int lenCol = startIndexCrossline;
                int insertionPoint = 0;
                while (lenCol < endIndexCrossline)
                {
                    // This stop also keeps lenCol inside the line when the window end lies past
                    // the last column. For example, columns 2..12 on a 10-column line with skip 3
                    // give 3 slots, for columns 2, 5 and 8, and the loop leaves when lenCol
                    // reaches 11.
                    if (insertionPoint >= sizeSparcedArray)
                    {
                        Trace.TraceInformation("ReadInlineTraces:Lines:{0}: {1}>={2}", LineName, lenCol, CrossLines);
                        //break while loop
                        break;
                    }

                    if (MaskData[lenCol] != -2147483647)
                    {
                        // The two integer words from PosLow and PosHigh are put into IntegerTypes
                        // and read back as one long byte position.
                        TraceBytePos.Integer0 = TraceBytePosLowData[lenCol];
                        TraceBytePos.Integer1 = TraceBytePosHighData[lenCol];
                        TracePositionInFile3D[insertionPoint] = TraceBytePos.Long0;

                        IndexGDB_XPositions[insertionPoint] = XData[lenCol];
                        IndexGDB_YPositions[insertionPoint] = YData[lenCol];
                    }
                    else
                    {
                        // A masked column keeps its slot but gets the sentinel position, so
                        // ReadTraceValues writes dummy samples; its coordinates are dummies too.
                        TracePositionInFile3D[insertionPoint] = -2147483647;

                        IndexGDB_XPositions[insertionPoint] = -1e+32;
                        IndexGDB_YPositions[insertionPoint] = -1e+32;
                    }
                    insertionPoint++;
                    lenCol += CrossLineWindowingSkip;
                }
            }
            catch (CERROR e)
            {
                Trace.TraceInformation(e.Message);
                throw;
            }
            finally
            {

                // The temporary channel VVs are released even when reading fails; the VVs and VA
                // from CreateVVs remain for the readers.
                if (XVV != null)
                {
                    XVV.Dispose();
                }

                if (YVV != null)
                {
                    YVV.Dispose();
                }

                if (MaskVV != null)
                {
                    MaskVV.Dispose();
                }
                if (PosHighVV != null)
                {
                    PosHighVV.Dispose();
                }
                if (PosLowVV != null)
                {
                    PosLowVV.Dispose();
                }

            }
        }

        /// <summary>
        /// This will create block based compressed GDB with Lines and Columns
        /// </summary>
        /// <param name="Lines">Inlines</param>
        /// <param name="MaxCols">Crosslines</param>
        private void Create3DSegyGDB(List<string> Lines, int MaxCols)
        {
            // GetGDBLinesRequried is applied to one inline's MaxCols traces to get InlineSplits.
            // Each inline then gets lines Line_0, Line_1 and so on, or one line under its own
            // name. Capacity is sized to that total with the same margins as CreateGDB.
            InlineSplits = GetGDBLinesRequried(MaxCols);
            GeoEngine.Core.GXNetX.CDB.CreateComp(gxNet,
                /* file name */             gdbFileName,

                /* rows */                  Lines.Count * InlineSplits + 50,
                // dim
                /* cols */                  requriedTraceFields.Length + 100,
                /* max */                   Lines.Count * InlineSplits + requriedTraceFields.Length + 150,

                /* row inc dim*/            10,
                /* col inc dim*/            100,

                "SUPER", "", 4096,

                /* comp mode  */            2);

            segyGDB = GeoEngine.Core.GXNetX.CDB.Open(gxNet, gdbFileName, "SUPER", "");
            // Computed before CreateGDBChannels, which sizes the Samples channel with it.
            windowedSamplesPerTrace = 1 + (SegyReader.Traces.Samples.WindowingEnd - SegyReader.Traces.Samples.WindowingStart) / SegyReader.Traces.Samples.DecimationFactor;

            for (int i = 0; i < Lines.Count; ++i)
            {
                if (InlineSplits > 1)
                {
                    for (int s = 0; s < InlineSplits; s++)
                    {
                        string SplitedLineName = string.Format("{0}_{1}", Lines[i], s);
                        int sym = segyGDB.CreateSymbEx(SplitedLineName, (int)eDB_TYPE.LINE, 0, 100, 1);
                        segyGDB.LockSymb(sym, (int)eDB_LOCK.READWRITE, 0);
                        segyGDB.SetLineType(sym, (int)eLINE_TYPE.NORMAL); // set the line type to be normal with time
                        segyGDB.UnLockSymb(sym);
                    }
                }
                else
                {
                    int sym = segyGDB.CreateSymbEx(Lines[i], (int)eDB_TYPE.LINE, 0, 100, 1);
                    segyGDB.LockSymb(sym, (int)eDB_LOCK.READWRITE, 0);
                    segyGDB.SetLineType(sym, (int)eLINE_TYPE.NORMAL); // set the line type to be normal with time
                    segyGDB.UnLockSymb(sym);
                }


            }
            CreateGDBChannels();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets UserCancledProcess when the GX stop check reports 1 and returns the flag, which
        /// stays true once set.
        /// </summary>
        private bool CheckIfUserCancled()
        {
            if (CSYS.iCheckStop(gxNet) == 1)
            {
                UserCancledProcess = true;
            }
            return UserCancledProcess;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// OK closes the dialog with OK unless DialogResult is set to None here, which happens when
        /// validation fails or throws. On success the field selection is saved. On an error, a
        /// non-empty message is shown and the GX error state is cleared.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (!bValidateDialog())
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
                SetExtraToINI();
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                GSYS.iClearErrAP();

                //make sure the dialog does not exit..
                DialogResult = System.Windows.Forms.DialogResult.None;
            }
        }
        #endregion

        #region Helper Structures
        /// <summary>
        /// Inclusive input trace range for one 2D line, boxed when passed to the worker as its
        /// argument.
        /// </summary>
        private struct Work2D
        {
            public int startTrace;
            public int endTrace;
        }
        #endregion
    }
}
