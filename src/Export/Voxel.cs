/*
 * Exports a windowed 3D SEG-Y survey to a voxel file through a dialog whose only input is the
 * output path. Run reads the settings, builds the line list and crossline range from an index
 * database and sizes each trace. It then shows the dialog, or refreshes the controls from the INI
 * when not interactive, and calls Execute. Execute opens a GX context and the index database and
 * starts a background worker, which fills a 3D pager by running ReadTracesInto3DPager over the
 * lines on several threads. The voxel is then generated from that pager. Run must fill Lines,
 * MaxCols and windowedSamplesPerTrace before any validation, because the free-space check
 * multiplies them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Runtime.ExceptionServices;

using Ixritra.Segy.Core;
using Ixritra.Segy.Core.Exceptions;
using Ixritra.Segy.Utilities;
using Ixritra.Segy.Utilities.OMParallel;

using Ixritra.GX.Controls;
using GeoEngine.Core.GXNet;
using Ixritra.Desktop.GXNetX;
using GeoEngine.Core.GXNetX;

using IVV = GeoEngine.Core.GXNetX.CVV;
using DB = GeoEngine.Core.GXNetX.CDB;
using VOX = GeoEngine.Core.GXNetX.CVOX;
using IPJ = GeoEngine.Core.GXNetX.CIPJ;
using META = GeoEngine.Core.GXNetX.CMETA;
using CPG = GeoEngine.Core.GXNetX.CPG;
using CSYS = GeoEngine.Core.GXNet.CSYS;

namespace Ixritra.Segy.GX.Export
{
    public class Voxel : BaseForm
    {
        /// <summary>
        /// Set by the caller before Run. It supplies the file name, sample window, decimation
        /// factor, byte order, data type and projection.
        /// </summary>
        public SegyReader SegyReader { get; set; }

        private CGXNETCore m_gxnet;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private BackgroundWorkerForm backgroundWorkerForm;
        /// <summary>
        /// Number of lines finished, summed across worker threads with Interlocked and turned into
        /// a percentage of Lines.Count.
        /// </summary>
        private int WorkDone;

        /// <summary>
        /// Once set by CheckIfUserCancled it stays true; nothing here clears it.
        /// </summary>
        private bool UserCancledProcess;
        /// <summary>
        /// Path and channel name come from the SEGY_USER_CONFIG group in Run.
        /// </summary>
        private string IndexGDBFileName;
        private string MaskChannelName;
        /// <summary>
        /// Opened in Execute on m_gxnet and shared by all reader threads. Every access locks on
        /// this object, and Execute's finally disposes it.
        /// </summary>
        private DB m_IndexGDB;

        /// <summary>
        /// Crossline index range set by GetMaxColumnIndex; the reader loop runs from the start
        /// index up to but not including the end index.
        /// </summary>
        private int startIndexCrossline;
        private int endIndexCrossline;

        /// <summary>
        /// Line names left after inline windowing. A line's position in this list is its row index
        /// in the pager.
        /// </summary>
        private List<string> Lines;
        /// <summary>
        /// Number of kept columns per line, one dimension of the pager.
        /// </summary>
        private int MaxCols;
        /// <summary>
        /// Step between kept crosslines; it stays 1 when windowing is off or the stored skip is
        /// zero or negative.
        /// </summary>
        private int CrossLineWindowingSkip;
        /// <summary>
        /// When true, the pager's line and column axes are swapped, the two intervals are exchanged
        /// and the rotation is reduced by 90.
        /// </summary>
        private bool XAxisDirectionReversed;
        /// <summary>
        /// Samples kept per trace after windowing and decimation; it is the pager's z size and the
        /// length of each sample vector.
        /// </summary>
        private int windowedSamplesPerTrace;

        /// <summary>
        /// Created on the worker thread and written by all reader threads under a lock on itself.
        /// It is read by VOX.GeneratePG and disposed in Execute's finally.
        /// </summary>
        private CPG segyPG3D;
        private System.ComponentModel.IContainer components;
        private PanelControl m_panelButtons;
        private ButtonControl m_btnOK;
        private ButtonControl m_btnCancel;
        private FileEditControl fileEditControlVoxel;
        private LabelControl labelControlVoxel;
        private INI ini;

        public Voxel()
        {
            this.InitializeComponent();
        }

        public Voxel(int iGeo)
            : base(iGeo)
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void InitializeForm()
        {
            base.InitializeForm();
        }

        /// <summary>
        /// Checks that the output path can be written and that its drive has room for the
        /// uncompressed float volume. Errors are added to strINIError and, when asked, shown on the
        /// file control.
        /// </summary>
        public override bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            bool b_return = true;

            string file_name = "";
            fileEditControlVoxel.GetFilePath(ref file_name);

            if (!(base.bValidateDialog(ref strINIError, bUseErrorProvider)))
            {
                b_return = false;
            }

            if (b_return)
            {
                FileStream fs = null;
                try
                {
                    // Opening for write and then deleting proves the path can be created. Any
                    // existing file at that path is removed by this test.
                    fs = File.OpenWrite(file_name);
                    fs.Close();
                    File.Delete(file_name);
                }
                catch (Exception ex)
                {
                    b_return = false;
                    if (bUseErrorProvider)
                    {
                        ControlErrorProvider.SetError(fileEditControlVoxel, ex.Message);
                    }
                    strINIError += fileEditControlVoxel.FormatINIErrorString(ex.Message);
                }
            }

            // check the avalibilty of the disk space
            if (b_return)
            {
                // The directory is taken up to the last backslash; a bare file name lies on the
                // drive of the current folder.
                int index = file_name.LastIndexOf("\\");
                string dir = index < 0 ? file_name : file_name.Substring(0, index);

                // One 4-byte float per sample, line and column. For example, 500 × 200 × 300 × 4 =
                // 120,000,000 bytes, reported as 114 MB. The first factor is cast to long so that
                // the product cannot overflow int.
                long windowedTraceSizesInByte = (long)windowedSamplesPerTrace * Lines.Count * MaxCols * 4;
                // GetFullPath resolves a relative folder against the current directory, so
                // GetPathRoot always yields the drive to query.
                DriveInfo info = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir)));
                if (info.TotalFreeSpace < windowedTraceSizesInByte)
                {
                    b_return = false;
                    string availibilty = string.Format("Not enough space on the dirve to create file. Requried {0} MB available {1} MB",
                        windowedTraceSizesInByte / (1024 * 1024), info.TotalFreeSpace / (1024 * 1024));
                    if (bUseErrorProvider)
                    {
                        ControlErrorProvider.SetError(fileEditControlVoxel, availibilty);
                    }
                    strINIError += fileEditControlVoxel.FormatINIErrorString(availibilty);
                }
            }

            return (b_return);
        }

        /// <summary>
        /// Entry point. It prepares the shared sizes, gets the output path interactively or from
        /// the INI, and runs Execute only when the result is OK. Errors with a message are rethrown
        /// to the host.
        /// </summary>
        [GeoEngine.Core.GXNet.CGXAttribute("")]
        public void Run()
        {
            DialogResult dr = DialogResult.OK;
            try
            {
                InitializeForm();

                Segy3DExportHelper segy3DExport_helper = new Segy3DExportHelper();
                IndexGDBFileName = "";
                // Both values are read by reference into empty strings, so an unset key leaves
                // them empty.
                CSYS.GtString("SEGY_USER_CONFIG", "INDEX_GDB_STRING", ref IndexGDBFileName);

                MaskChannelName = "";
                CSYS.GtString("SEGY_USER_CONFIG", "INDEX_GDB_MASK_CHANNEL_STRING", ref MaskChannelName);

                this.CrossLineWindowingSkip = 1;
                // The skip is read only when the windowing flag both exists and is true; otherwise
                // every crossline is kept.
                if (CSYS.iExistInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True &&
                    CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True)
                {
                    this.CrossLineWindowingSkip = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_CROSSLINE_WINDOW_SKIP_INT");
                    if (this.CrossLineWindowingSkip <= 0)
                    {
                        this.CrossLineWindowingSkip = 1;
                    }
                }

                // This read-only handle is only used to build the line list and column range, and
                // it is disposed before the dialog shows. Execute opens its own handle on the GX
                // context.
                GeoEngine.Core.GXNet.CDB indexGDB = GeoEngine.Core.GXNet.CDB.OpenReadOnly(this.IndexGDBFileName, "SUPER", "");
                {
                    segy3DExport_helper.SegyReader = this.SegyReader;
                    Lines = segy3DExport_helper.CreateLineList(indexGDB);
                    // Windowing edits the list in place through the reference, so later counts and
                    // indexes refer to the trimmed list.
                    segy3DExport_helper.ApplyInlineWindowing(ref Lines);

                    // Returns the column count and fills the start and end crossline indexes that
                    // ReadTracesInto3DPager walks.
                    MaxCols = segy3DExport_helper.GetMaxColumnIndex(indexGDB, Lines, CrossLineWindowingSkip, ref startIndexCrossline, ref endIndexCrossline);
                }
                // Inclusive sample window reduced by the decimation factor, using integer
                // division. For example, a window of 100..1099 with factor 2 gives 1 + 999 / 2 =
                // 500 samples per trace. The free-space check needs it before the dialog shows.
                windowedSamplesPerTrace = (1 + (SegyReader.Traces.Samples.WindowingEnd - SegyReader.Traces.Samples.WindowingStart) / SegyReader.Traces.Samples.DecimationFactor);
                indexGDB.Dispose();
                indexGDB = null;

                // In batch mode the dialog is skipped and dr stays OK, so Execute runs with the
                // path taken from the INI.
                if (CSYS.iInteractive() != 0)
                {
                    dr = this.ShowDialog();
                }
                else
                {
                    ini.RefreshControls();
                }
            }
            catch (ApplicationException aex)
            {
                // ApplicationException's are to adhere to INI control error handling functionality
                if (aex.Message.Length > 0)
                {
                    throw aex;  // if message length is non-zero, signal to master GX the error
                }
                else
                {
                    dr = DialogResult.Cancel;   // this caller will handle iClearErrAP reset
                }
            }
            catch (Exception e)
            {
                // pass exceptions to the app which will display as GX error
                throw e;
            }

            // Cancel, or an ApplicationException with an empty message, skips the export.
            if (dr == DialogResult.OK)
            {
                try
                {
                    Execute();
                }
                catch (Exception e)
                {
                    // An exception with an empty message is dropped, and Run then returns
                    // normally.
                    if (e.Message.Length > 0)
                    {
                        System.Diagnostics.Trace.TraceError(e.Message);
                        throw e;    // toss and return gracefully
                    }
                }
            }
        }

        /// <summary>
        /// Validates again, warns about large volumes, builds the pager on a background worker and
        /// then writes the voxel. The finally block releases the GX objects on every path,
        /// including a No at the memory prompt or a cancel.
        /// </summary>
        private void Execute()
        {
            string strError = string.Empty;

            // valdate dialog
            if (!bValidateDialog(ref strError, false))
            {
                // Validation without the error provider collects messages only; this is the only
                // check of path and space when the dialog was not shown.
                CSYS.Abort(strError);
            }

            try
            {
                // check memory availibility
                long sizeInMB = ((long)windowedSamplesPerTrace * Lines.Count * MaxCols * 4) / (1024 * 1024);

                if (sizeInMB > 512)
                {
                    DialogResult iResult = System.Windows.Forms.MessageBox.Show(
                        "The memory foot print of the voxel is greater than 512 MB.\n"
                    + " Continuing will seriously degrade system performance. "
                    + "Do you want to continue?\n"
                    + "Press [Yes] to continue. Press [No] to window the SEGY file first.",
                        "Voxel Export Warning",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);

                    if (iResult == DialogResult.No)
                    {
                        return;    // This will fall through to review pane
                    }
                }

                // check if the survey direction is reversed
                XAxisDirectionReversed = false;
                // Read before the worker starts, because DoWork and the readers use it to choose
                // the pager layout.
                if (CSYS.iExistInt("SEGY_USER_CONFIG", "SEGY_3D_SURVEY_ORIENTATION_INT") == 1 &&
                    CSYS.iGetInt("SEGY_USER_CONFIG", "SEGY_3D_SURVEY_ORIENTATION_INT") == 1)
                {
                    XAxisDirectionReversed = true;
                }

                // New GX context for this run; the VVs, pager, IPJ and META created on it depend
                // on it staying open.
                m_gxnet = new CGX_NET("Voxel", "Export", 0, 0, 0);
                m_IndexGDB = DB.OpenReadOnly(this.m_gxnet, this.IndexGDBFileName, "SUPER", "");

                /// create background worker progress
                this.backgroundWorkerForm = new BackgroundWorkerForm();
                backgroundWorkerForm.labelMainTask.Text = "3D SEG-Y to Voxel Export:Step 1 of 2 ";
                backgroundWorkerForm.labelSubTask.Text = "Creating 3D pager";
                this.backgroundWorker = this.backgroundWorkerForm.BackgroundWorker;

                this.backgroundWorker.WorkerReportsProgress = true;
                this.backgroundWorker.WorkerSupportsCancellation = true;
                this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
                this.backgroundWorker.RunWorkerAsync();

                this.backgroundWorkerForm.ShowDialog();
                if (this.backgroundWorkerForm.Error != null)
                {
                    // Errors on the worker are stored on the form and rethrown here.
                    // ExceptionDispatchInfo keeps the original stack trace.
                    ExceptionDispatchInfo.Capture(this.backgroundWorkerForm.Error).Throw();
                }

                // The voxel is written only when no cancellation was requested.
                if (this.backgroundWorker.CancellationPending == false)
                {
                    DateTime dtStart = DateTime.Now;

                    double xcentre = CSYS.rGetReal("SEGY_USER_SELECTION", "VOXEL_ORIGIN_X_DOUBLE");
                    double ycentre = CSYS.rGetReal("SEGY_USER_SELECTION", "VOXEL_ORIGIN_Y_DOUBLE");
                    double rotation = CSYS.rGetReal("SEGY_USER_SELECTION", "VOXEL_ROTATION_DOUBLE");

                    // The inline skip is read in every case but applied only when windowing is
                    // enabled.
                    int inlineSkip = CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_INLINE_WINDOW_SKIP_INT");
                    double inline_interval = CSYS.rGetReal("SEGY_USER_CONFIG", "VOXEL_INLINE_SAMPLE_INTERVAL_DOUBLE");
                    double crossline_interval = CSYS.rGetReal("SEGY_USER_CONFIG", "VOXEL_CROSSLINE_SAMPLE_INTERVAL_DOUBLE");
                    if (CSYS.iExistInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True &&
                             CSYS.iGetInt("SEGY_USER_SELECTION", "SEGY_3D_WINDOWING_ENABLED_INT") == (int)GS.True)
                    {
                        // Kept lines are skip lines apart, so the spacing grows with it. For
                        // example, 12.5 with a crossline skip of 2 gives 25.
                        inline_interval = inline_interval * (inlineSkip);
                        crossline_interval = crossline_interval * (CrossLineWindowingSkip);
                    }

                    // Matches the swapped pager axes from DoWork, so each interval follows the
                    // axis it now measures.
                    if (this.XAxisDirectionReversed)
                    {
                        double t = inline_interval;
                        inline_interval = crossline_interval;
                        crossline_interval = t;
                        rotation -= 90;
                    }

                    // compute zmax origin from the last sample that the decimation reaches.
                    double zmaxorigin = -1.0 * (SegyReader.Traces.Samples.WindowingStart + (windowedSamplesPerTrace - 1) * SegyReader.Traces.Samples.DecimationFactor) * SegyReader.Traces.Samples.Interval;

                    string voxel_file = "";
                    string strWKT = "";
                    fileEditControlVoxel.GetFilePath(ref voxel_file);
                    // The SEG-Y projection is passed as XML into the IPJ, and Set3DView applies
                    // the origin and rotation read above.
                    SegyReader.Projection.IGetXML(ref strWKT);
                    // Turns GX progress on for step 2; it is turned off again after the voxel is
                    // written.
                    GeoEngine.Core.GXNetX.CSYS.Progress(this.m_gxnet, 1);
                    GeoEngine.Core.GXNetX.CSYS.ProgName(this.m_gxnet, "Writing Voxel: Step 2 of 2", 1);

                    IPJ ipj = IPJ.Create(this.m_gxnet);
                    ipj.SetXML(strWKT);
                    ipj.Set3DView(xcentre, ycentre, 0, 0, 0, rotation, 1, 1, 1);

                    META meta = META.Create(this.m_gxnet);

                    // The z origin is zmaxorigin and the z spacing is the interval times the
                    // decimation factor. For example, WindowingStart 100, 500 samples, factor 2
                    // and interval 4 give −(100 + 499 × 2) × 4 = −4392 and a spacing of 8.
                    VOX vox = VOX.GeneratePG(this.m_gxnet, voxel_file, this.segyPG3D, 0.0, 0.0, zmaxorigin, inline_interval, crossline_interval, SegyReader.Traces.Samples.Interval * SegyReader.Traces.Samples.DecimationFactor, ipj, meta);

                    vox.Dispose();
                    ipj.Dispose();
                    meta.Dispose();

                    GeoEngine.Core.GXNetX.CSYS.Progress(this.m_gxnet, 0);

                    DateTime dtEnd = DateTime.Now;

                    Trace.TraceInformation("Voxel written in {0} s", (dtEnd - dtStart).TotalSeconds);
                }
            }
            finally
            {
                // The fields are disposed but not set to null.
                if (m_IndexGDB != null)
                    m_IndexGDB.Dispose();
                if (segyPG3D != null)
                    segyPG3D.Dispose();
                if (this.m_gxnet != null)
                    this.m_gxnet.Dispose();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It creates the pager, then hands the line array to a parallel
        /// loop and blocks until every reader finishes.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorkerForm.ProgressInfo pInfo = new BackgroundWorkerForm.ProgressInfo();
                DateTime dtStart = DateTime.Now;

                this.WorkDone = 0;
                // Rows are lines and columns are kept crosslines; reversal swaps them to match the
                // index order used in WriteTrace3D.
                int col = this.MaxCols;
                int row = this.Lines.Count;

                if (this.XAxisDirectionReversed)
                {
                    int swap = col;
                    col = row;
                    row = swap;
                }

                // create a  3D pg
                {
                    Trace.TraceInformation("Creating PG3D( nX={0}, nY={1}, nZ={2})", row, col, this.windowedSamplesPerTrace);

                    // Dimensions are z samples, then columns, then rows. Dummy is called before
                    // any trace is written, so cells skipped by the mask keep what Dummy set.
                    this.segyPG3D = CPG.Create3D(this.m_gxnet, this.windowedSamplesPerTrace, col, row, 4);   // 4 is for GS_FLOAT
                    this.segyPG3D.Dummy();
                    this.backgroundWorker.ReportProgress(1);
                }

                if (this.backgroundWorker.CancellationPending == true)
                {
                    throw new Ixritra.Segy.Core.Exceptions.UserRequestedCancelException();
                }

                // parallelize this
                MPBase<string>.ProcessorCount = Math.Max(1, Environment.ProcessorCount - 1);

                // Each thread receives a start, end and step over the line indexes and calls
                // ReadTracesInto3DPager.
                For<string>.InterleavedTask action = this.ReadTracesInto3DPager;
                For<string> interleaveLoop = new For<string>();

                interleaveLoop.Run(this.Lines.ToArray(), null, action);
                interleaveLoop.WaitComplete();

                DateTime dtEnd = DateTime.Now;
                Trace.TraceInformation("SEG-Y PG3D Generated in  {0} s", (dtEnd - dtStart).TotalSeconds);
            }
            catch (UserRequestedCancelException)
            {
                // A cancel ends the work quietly; any other error reaches the progress window.
            }
        }

        /// <summary>
        /// Reader for one share of the lines. Each thread opens its own read-only stream with
        /// FileShare.Read so that seeks do not collide. GX objects are created under the m_gxnet
        /// lock, index reads happen under the m_IndexGDB lock, and pager writes happen under the
        /// segyPG3D lock.
        /// </summary>
        public void ReadTracesInto3DPager(int start, int end, int inc, object[] arguments)
        {
            /// create background worker progress
            BackgroundWorkerForm.ProgressInfo pInfo = new BackgroundWorkerForm.ProgressInfo();
            pInfo.TaskType = BackgroundWorkerForm.ProgressInfo.ProgressType.SubTask;

            IntegerTypes traceBytePosition = new IntegerTypes();
            FileStream fs = null;
            IVV IvvPosHigh = null;
            IVV IvvMask = null;
            IVV IvvPosLow = null;
            IVV IvvSamples = null;
            FloatVector floatVector = null;
            IntVector intVectorMask = null;
            IntVector intVectorPosHigh = null;
            IntVector intVectorPosLow = null;
            int index = 0;
            try
            {
                fs = new FileStream(SegyReader.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                // VV creation on the shared GX context is serialized across threads.
                lock (m_gxnet)
                {
                    IvvMask = IVV.CreateExt(m_gxnet, (int)eVVTYPE.LONG, 0);
                    IvvMask.MakeMemBased();

                    IvvPosHigh = IVV.CreateExt(m_gxnet, (int)eVVTYPE.LONG, 0);
                    IvvPosHigh.MakeMemBased();

                    IvvPosLow = IVV.CreateExt(m_gxnet, (int)eVVTYPE.LONG, 0);
                    IvvPosLow.MakeMemBased();

                    // significance of iSample
                    // supplying sample size will copy of the test of the vv
                    // since sample size can be limited we will supply the windowedSampleSize
                    // if it is set to 0, the vv contains the same number of element as that of the group
                    // that owns it 
                    IvvSamples = IVV.CreateExt(m_gxnet, 4, this.windowedSamplesPerTrace);
                    IvvSamples.MakeMemBased();

                    // The loop below fills floatVector for each trace, and the pager is then
                    // written from IvvSamples.
                    floatVector = CGXNETCore.GetFloatVV(IvvSamples, this.windowedSamplesPerTrace);
                }

                // Only the low four bits are kept as the byte count; for example, 0x14 gives 4.
                int bytesPerSample = (int)SegyReader.BinaryHeader.DataTypeSize & 0x0f;
                int samplesPerTrace = SegyReader.Traces.Samples.Count;
                // The buffer covers the whole trace; windowing happens while copying out of it.
                int bufferSizeInBytes = samplesPerTrace * bytesPerSample;

                // A missing channel leaves its index at 0.
                int channelIndex_MASK = 0;
                int channelIndex_POSHIGH = 0;
                int channelIndex_POSLOW = 0;

                lock (m_IndexGDB)
                {
                    if (m_IndexGDB.iExistChan(MaskChannelName) == (int)GS.True)
                    {
                        channelIndex_MASK = m_IndexGDB.FindChan(MaskChannelName);
                    }
                    if (m_IndexGDB.iExistChan("PosHigh") == (int)GS.True)
                    {
                        channelIndex_POSHIGH = m_IndexGDB.FindChan("PosHigh");
                    }
                    if (m_IndexGDB.iExistChan("PosLow") == (int)GS.True)
                    {
                        channelIndex_POSLOW = m_IndexGDB.FindChan("PosLow");
                    }
                }

                // Keeps the last share of work from indexing past the list.
                if (end > this.Lines.Count)
                    end = this.Lines.Count;

                for (int lineIndex = start; lineIndex < end; lineIndex += inc)
                {
                    if (this.backgroundWorker.CancellationPending == true)
                    {
                        throw new Ixritra.Segy.Core.Exceptions.UserRequestedCancelException();
                    }

                    if (lineIndex == this.Lines.Count)
                    {
                        break;
                    }

                    string line = Lines[lineIndex];
                    if (line != null)
                    {
                        // The symbol locks, three reads and unlocks stay together under one lock
                        // so that threads never interleave locks on the same symbols.
                        lock (m_IndexGDB)
                        {
                            int lineSymbol = m_IndexGDB.FindSymb(line, (int)eDB_TYPE.LINE);

                            m_IndexGDB.LockSymb(lineSymbol, (int)eDB_LOCK.READONLY, -1);

                            m_IndexGDB.LockSymb(channelIndex_MASK, (int)eDB_LOCK.READONLY, -1);
                            m_IndexGDB.LockSymb(channelIndex_POSHIGH, (int)eDB_LOCK.READONLY, -1);
                            m_IndexGDB.LockSymb(channelIndex_POSLOW, (int)eDB_LOCK.READONLY, -1);

                            m_IndexGDB.GetChanVV(lineSymbol, channelIndex_MASK, IvvMask);
                            m_IndexGDB.GetChanVV(lineSymbol, channelIndex_POSHIGH, IvvPosHigh);
                            m_IndexGDB.GetChanVV(lineSymbol, channelIndex_POSLOW, IvvPosLow);

                            m_IndexGDB.UnLockSymb(channelIndex_POSLOW);
                            m_IndexGDB.UnLockSymb(channelIndex_POSHIGH);
                            m_IndexGDB.UnLockSymb(channelIndex_MASK);
                            m_IndexGDB.UnLockSymb(lineSymbol);
                        }

                        // PosHigh's length bounds the column loop, and the mask and PosLow vectors
                        // are read with that same length.
                        int length = IvvPosHigh.iLength();
                        lock (m_gxnet)
                        {
                            intVectorMask = CGXNETCore.GetIntVV(IvvMask, length);
                            intVectorPosHigh = CGXNETCore.GetIntVV(IvvPosHigh, length);
                            intVectorPosLow = CGXNETCore.GetIntVV(IvvPosLow, length);
                        }
                        int positionIndex = 0;
                        // j advances by the crossline skip through the extra step at the loop's
                        // end, while positionIndex counts kept columns. For example, start 10, end
                        // 20 and skip 3 visit 10, 13, 16 and 19 as columns 0 to 3.
                        for (int j = this.startIndexCrossline; j < this.endIndexCrossline; j++)
                        {
                            if (j >= length)
                            {
                                break;
                            }

                            if (this.backgroundWorker.CancellationPending == true)
                            {
                                throw new Ixritra.Segy.Core.Exceptions.UserRequestedCancelException();
                            }

                            // Columns carrying this mask value are not read, but positionIndex
                            // still advances so later traces keep their column.
                            if (intVectorMask[j] != -2147483647)
                            {
                                // The trace's byte offset is stored as two 32-bit halves. They are
                                // joined through IntegerTypes, and then the trace header is
                                // skipped to reach the first sample.
                                traceBytePosition.Integer0 = intVectorPosLow[j];
                                traceBytePosition.Integer1 = intVectorPosHigh[j];

                                long filePosition = traceBytePosition.Long0 + TraceHeader.TotalByteLength;

                                fs.Seek(filePosition, SeekOrigin.Begin);
                                byte[] bytes = new byte[bufferSizeInBytes];
                                // A short read ends the column loop for this line.
                                if (fs.Read(bytes, 0, bufferSizeInBytes) != bufferSizeInBytes)
                                    break;

                                if (SegyReader.isBigEndian == true)
                                {
                                    // Samples are swapped to little-endian according to the data
                                    // type size before conversion.
                                    BitUtils.MakeBufferLittleEndian(ref bytes, SegyReader.BinaryHeader.DataTypeSize);
                                }

                                // copy to float vector and perform windowing at the sample level
                                int bufferIndex = this.SegyReader.Traces.Samples.WindowingStart * bytesPerSample;
                                // The vector is filled from its last slot backwards, so the last
                                // sample the decimation reaches lands at index 0 and the trace is
                                // stored in reverse order. This matches the negative z origin
                                // taken from that sample in Execute.
                                int i = this.windowedSamplesPerTrace - 1;
                                // Inclusive walk stepping by the decimation factor. For example,
                                // start 100, end 1099, factor 2 and 4 bytes read byte offsets 400
                                // to 4392 in steps of 8, which gives 500 samples while i falls
                                // from 499 to 0.
                                while (bufferIndex <= this.SegyReader.Traces.Samples.WindowingEnd * bytesPerSample)
                                {
                                    floatVector[i--] = FieldProperty.FloatBitConvert(this.SegyReader.BinaryHeader.DataTypeSize, bytes, bufferIndex);
                                    bufferIndex += bytesPerSample * this.SegyReader.Traces.Samples.DecimationFactor;
                                }
                                // The pager is shared across threads, so writes are serialized.
                                // The reversed case swaps the row and column arguments to match
                                // the swapped dimensions.
                                lock (segyPG3D)
                                {
                                    if (this.XAxisDirectionReversed)
                                    {
                                        this.segyPG3D.WriteTrace3D(positionIndex, lineIndex, 0, 0, IvvSamples);

                                    }
                                    else
                                    {
                                        this.segyPG3D.WriteTrace3D(lineIndex, positionIndex, 0, 0, IvvSamples);
                                    }
                                }
                            }
                            ++positionIndex;
                            j += this.CrossLineWindowingSkip - 1;
                        }
                    }
                    // Every five lines a thread adds its count to WorkDone and reports a
                    // percentage. For example, 50 of 200 lines reports 25; fewer than five lines
                    // left at the end are not added.
                    ++index;
                    if (index % 5 == 0)
                    {
                        Interlocked.Add(ref this.WorkDone, index);
                        this.backgroundWorker.ReportProgress((this.WorkDone * 100) / this.Lines.Count, pInfo);
                        index = 0;
                    }
                }
            }
            catch (UserRequestedCancelException exp)
            {
                // A cancel is logged and the method returns; finally still releases the VVs and
                // closes the stream.
                Trace.TraceInformation(exp.Message);
            }
            finally
            {
                if (IvvPosHigh != null) IvvPosHigh.Dispose();
                if (IvvMask != null) IvvMask.Dispose();
                if (IvvPosLow != null) IvvPosLow.Dispose();
                if (IvvSamples != null) IvvSamples.Dispose();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Polls the GX stop request; once a stop is seen, the flag stays true on later calls.
        /// </summary>
        private bool CheckIfUserCancled()
        {
            if (GeoEngine.Core.GXNetX.CSYS.iCheckStop(this.m_gxnet) == 1)
            {
                UserCancledProcess = true;
            }
            return (UserCancledProcess);
        }

        /// <summary>
        /// A failed check sets DialogResult to None, which keeps the dialog open. On success the
        /// current values are saved to the INI before it closes. Errors are shown, and the GX error
        /// state is cleared.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (!bValidateDialog())
                {
                    DialogResult = DialogResult.None;
                    return;
                }
                ini.SyncDiskToMatchCurrentControls();
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                CSYS.iClearErrAP();
                DialogResult = DialogResult.None;
            }
        }

        private void Read()
        {
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Requireds the method for designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Ixritra.GX.Controls.StringParameter stringParameterVoxelFile = new Ixritra.GX.Controls.StringParameter();
            this.m_panelButtons = new Ixritra.GX.Controls.PanelControl();
            this.m_btnOK = new Ixritra.GX.Controls.ButtonControl();
            this.m_btnCancel = new Ixritra.GX.Controls.ButtonControl();
            this.fileEditControlVoxel = new Ixritra.GX.Controls.FileEditControl();
            this.labelControlVoxel = new Ixritra.GX.Controls.LabelControl();
            this.ini = new Ixritra.GX.Controls.INI(this.components);
            this.m_panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.m_btnCancel);
            this.m_panelButtons.Location = new System.Drawing.Point(1, 55);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.Size = new System.Drawing.Size(302, 47);
            this.m_panelButtons.TabIndex = 12;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.m_btnOK.Location = new System.Drawing.Point(128, 12);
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
            this.m_btnCancel.Location = new System.Drawing.Point(207, 12);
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
            // fileEditControlVoxel
            // 
            this.fileEditControlVoxel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.fileEditControlVoxel.ErrorProviderBuddy = this.labelControlVoxel;
            this.fileEditControlVoxel.FileMustExist = Ixritra.GX.Controls.FileMustExistEnum.No;
            this.fileEditControlVoxel.FileOpenSave = Ixritra.GX.Controls.FileOpenSaveEnum.Save;
            this.fileEditControlVoxel.Filters = new Ixritra.GX.Controls.Helpers.FileFilters[] {
        Ixritra.GX.Controls.Helpers.FileFilters.VOXEL};
            this.fileEditControlVoxel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.fileEditControlVoxel.Location = new System.Drawing.Point(108, 9);
            this.fileEditControlVoxel.Name = "fileEditControlVoxel";
            this.fileEditControlVoxel.Size = new System.Drawing.Size(180, 21);
            this.fileEditControlVoxel.TabIndex = 18;
            // 
            // labelControlVoxel
            // 
            this.labelControlVoxel.BuddyControl = null;
            this.labelControlVoxel.Location = new System.Drawing.Point(11, 12);
            this.labelControlVoxel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.labelControlVoxel.Name = "labelControlVoxel";
            this.labelControlVoxel.Size = new System.Drawing.Size(89, 13);
            this.labelControlVoxel.TabIndex = 17;
            this.labelControlVoxel.Text = "Output Voxel File";
            // 
            // ini
            // 
            this.ini.GroupName = "SEGY_EXPORT_VOXEL";
            this.ini.GSColorParameters = new Ixritra.GX.Controls.GSColorParameter[0];
            this.ini.IntParameters = new Ixritra.GX.Controls.IntParameter[0];
            this.ini.RealParameters = new Ixritra.GX.Controls.RealParameter[0];
            stringParameterVoxelFile.BuddyControl = this.fileEditControlVoxel;
            stringParameterVoxelFile.DefaultValue = "";
            stringParameterVoxelFile.HelpDescription = "(none)";
            stringParameterVoxelFile.Name = "VOXEL_FILE";
            this.ini.StringParameters = new Ixritra.GX.Controls.StringParameter[] {
        stringParameterVoxelFile};
            // 
            // Voxel
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(302, 102);
            this.Controls.Add(this.fileEditControlVoxel);
            this.Controls.Add(this.labelControlVoxel);
            this.Controls.Add(this.m_panelButtons);
            this.HelpTopicID = "segyreader.export_as_ixritra_voxel";
            this.Name = "Voxel";
            this.Text = "SEG-Y To Voxel Export";
            this.m_panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
