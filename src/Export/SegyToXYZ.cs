/*
 * Shows a small dialog that stores an output file name under the SEGY_XYZ_EXPORT settings group,
 * then writes the samples of a SEG-Y file as rows of X, Y, time and amplitude. Run shows the
 * dialog only in interactive mode and calls Execute when the result is OK, so scripted runs go
 * straight to the export with stored settings. SegyReader must be set before Run; it supplies the
 * file, trace and sample windows, decimation and headers. Execute reads each chosen trace by byte
 * offset and takes positions from Navigation when set, otherwise from the trace header.
 */
namespace Ixritra.Segy.GX.Export
{
    using GeoEngine.Core.GXNet;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Ixritra.GX.Controls;
    using Ixritra.Segy.Core;
    using Ixritra.Segy.Utilities;
    using System.IO;
    using System.Globalization;
    using Ixritra.Segy.Navigation.CoordinateSystems;
    using Segy.Navigation;


   public class SegyToXYZ : BaseForm
    {
       

        private PanelControl m_panelButtons;
        private ButtonControl m_btnOK;
        private ButtonControl m_btnCancel;
        private IContainer components;
        /// <summary>
        /// Binds the XYZ_FILENAME_STRING parameter to the file edit control; Execute reads the
        /// output path from it.
        /// </summary>
        private INI ini;
        private FileEditControl fileEditControlXYZFile;
        private LabelControl labelXYZFile;

        



        public SegyToXYZ()
        {
            this.InitializeComponent();
        }

        public SegyToXYZ(int iGeo)
            : base(iGeo)
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Properties
        /// <summary>
        /// Optional; when null, positions come from the trace header coordinates instead.
        /// </summary>
        public INavigation Navigation { get; set; }
        public SegyReader SegyReader { get; set; }
       
       

        #endregion




        protected override void InitializeForm()
        {
            base.InitializeForm();
        }

        public override bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            bool bRetVal = true;

            if (!base.bValidateDialog(ref strINIError, bUseErrorProvider))
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        [CGXAttribute("")]
        public void Run()
        {
            DialogResult result = DialogResult.OK;

            try
            {
                InitializeForm();
                if (CSYS.iInteractive() != 0)
                {
                    result = this.ShowDialog();
                }
            }
            catch (ApplicationException ae)
            {
                // An ApplicationException with an empty message is treated as a cancel; any other
                // message aborts.
                if (ae.Message.Length > 0)
                {
                    CSYS.Abort(ae.Message);
                }
                else
                {
                    result = DialogResult.Cancel;
                }
            }
            catch (Exception e)
            {
                CSYS.Abort("Failure in the \"" + this.Name + "\" GX.NET Form (" + e.Message + ")");
            }

            if (result == DialogResult.OK)
            {
                try
                {
                    Execute();
                }
                catch (Exception e)
                {
                    // Exceptions with an empty message end the export silently.
                    if (e.Message.Length > 0)
                    {
                        CSYS.Abort(e.Message);
                    }
                }
            }
        }

        private void Execute()
        {
            string strINIError = String.Empty;

            // Validated again here because non-interactive runs never pass through the OK handler.
            if (!this.bValidateDialog(ref strINIError, false))
            {
                CSYS.Abort(strINIError);
            }
            // Declared outside the try so the finally block closes the writer, and with it the
            // output stream, on error or stop.
            StreamWriter sw = null;
            try
            {
                // The low four bits of DataTypeSize give the bytes per sample; with 4-byte samples
                // and 1000 samples a trace body is 4000 bytes.
                int dataSize = ((int)SegyReader.BinaryHeader.DataTypeSize & 0x0F);
                int dataBlockSize = dataSize * SegyReader.Traces.Samples.Count;


                CSYS.Progress(1);
                CSYS.ProgName("Exporting Traces as XYZ", 1);
                int maxWindow = (SegyReader.Traces.WindowingEnd - SegyReader.Traces.WindowingStart) / SegyReader.Traces.DecimationFactor;
                string xyzFile = ini.GetString("XYZ_FILENAME_STRING");                     
                using (FileStream fs = new FileStream(SegyReader.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    //create xyz file
                    FileStream xyzFs = new FileStream(xyzFile, FileMode.Create, FileAccess.Write);
                    sw = new StreamWriter(xyzFs);
                    sw.WriteLine("//X,Y,Z,Value");

                    // Trace numbers are 1-based and WindowingEnd is included: start 1, end 10 and
                    // decimation 3 visit traces 1, 4, 7 and 10.
                    for (int i = SegyReader.Traces.WindowingStart; i <= SegyReader.Traces.WindowingEnd; i = i + SegyReader.Traces.DecimationFactor)
                    {
                        // Assumes every trace has a 240-byte header and the same body size, so
                        // trace 3 with a 4000-byte body starts 2 × 4240 = 8480 bytes after the
                        // first trace.
                        long traceByte = SegyReader.FirstTraceBytePosition + ((i - 1) * ((long)TraceHeader.TotalByteLength + dataBlockSize));
                        fs.Seek(traceByte, SeekOrigin.Begin);

                        //read trace header
                        byte[] trace_header = new byte[TraceHeader.TotalByteLength];
                        // A short read throws and ends the export; rows already written remain in
                        // the output file.
                        if (fs.Read(trace_header, 0, TraceHeader.TotalByteLength) != TraceHeader.TotalByteLength)
                        {
                            throw new Ixritra.Segy.Core.Exceptions.InvalidFileException("File too short.");
                        }
                        var currentTraceHeader = TraceHeader.CreateFromTraceHeaderBytes(SegyReader.Traces, trace_header, SegyReader.isBigEndian);


                        //read trace data
                        byte[] trace_data = new byte[dataBlockSize];
                        if (fs.Read(trace_data, 0, dataBlockSize) != dataBlockSize)
                        {
                            throw new Ixritra.Segy.Core.Exceptions.InvalidFileException("File too short.");
                        }
                        if (SegyReader.isBigEndian)
                        {
                            // Only the bytes of the sample window are converted, which is the
                            // range the loop below reads.
                            BitUtils.MakeBufferLittleEndian(ref trace_data, SegyReader.BinaryHeader.DataTypeSize,
                                                            SegyReader.Traces.Samples.WindowingStart * dataSize,
                                                            SegyReader.Traces.Samples.WindowingEnd * dataSize);
                        }

                        //write xyz
                        int time = SegyReader.Traces.Samples.WindowingStart;
                        // Steps by byte offset: sample window 0 to 9 with decimation 2 and 4-byte
                        // samples reads offsets 0, 8, 16, 24 and 32, that is samples 0, 2, 4, 6
                        // and 8.
                        for (int traceDataIndex = SegyReader.Traces.Samples.WindowingStart * dataSize; traceDataIndex <= SegyReader.Traces.Samples.WindowingEnd * dataSize; traceDataIndex = traceDataIndex + SegyReader.Traces.Samples.DecimationFactor * dataSize)
                        {
                            var value = FieldProperty.FloatBitConvert(SegyReader.BinaryHeader.DataTypeSize, trace_data, traceDataIndex);

                            var location = new Point2D<double>()
                            {
                                X = i,
                                Y = 0.0
                            };

                            if(Navigation != null)
                            {
                                Navigation.TryPredictTraceCoordinate(i, out location);
                            }
                            else
                            {
                                // Applies the SEG-Y coordinate scalar: positive values multiply,
                                // negative values divide by their magnitude, and zero means 1. A
                                // scalar of -100 turns a header X of 123456 into 1234.56.
                                double coordScale = 1;
                                if (currentTraceHeader.Properties.ContainsKey(TraceHeaderFieldName.SourceGroupScalar.ToString()))
                                {
                                    coordScale = FieldProperty.GetFloatValue(currentTraceHeader.Properties[TraceHeaderFieldName.SourceGroupScalar.ToString()]);
                                    coordScale = coordScale == 0 ? 1 : coordScale;
                                    if (coordScale < 0)
                                    {
                                        coordScale = -1 / coordScale;
                                    }
                                }

                                if (currentTraceHeader.Properties.ContainsKey(TraceHeaderFieldName.RecGruopLocationX.ToString()))
                                {
                                    // The Y field is read only when the X field is present.
                                    location.X = FieldProperty.GetFloatValue(currentTraceHeader.Properties[TraceHeaderFieldName.RecGruopLocationX.ToString()]) * coordScale;
                                    location.Y = FieldProperty.GetFloatValue(currentTraceHeader.Properties[TraceHeaderFieldName.RecGruopLocationY.ToString()]) * coordScale;
                                }
                                else
                                {
                                    location.X = traceDataIndex;
                                    location.Y = traceDataIndex * 100;
                                }
                            }
                            // Fields are separated by commas, so numbers keep the invariant
                            // culture's decimal point.
                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", location.X, location.Y, time * SegyReader.Traces.Samples.Interval, value));
                            time += SegyReader.Traces.Samples.DecimationFactor;
                        }

                        // Progress is updated once per trace; a stop request ends the loop and
                        // keeps the rows written so far.
                        CSYS.ProgUpdateL((i - SegyReader.Traces.WindowingStart) / SegyReader.Traces.DecimationFactor, maxWindow);
                        if (CSYS.iCheckStop() == 1)
                        {
                            break;
                        }

                    }

                }
            }
            finally
            {
                // Runs even when reading fails, so the progress display is always closed.
                CSYS.Progress(0);
                if(sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Keeps the dialog open by resetting DialogResult to None when validation fails or throws,
        /// since the button's own result is OK. A thrown message is shown to the user and the API
        /// error stack is cleared before the user can retry.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.bValidateDialog())
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                {
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                
        


                CSYS.iClearErrAP();       // restart the API error stack


                this.DialogResult = DialogResult.None;
            }
        }

        
        /// <summary>
        /// Designer layout; the file control opens in save mode with CSV filters, and the INI
        /// component ties its value to the SEGY_XYZ_EXPORT group.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Ixritra.GX.Controls.StringParameter stringParameter1 = new Ixritra.GX.Controls.StringParameter();
            this.fileEditControlXYZFile = new Ixritra.GX.Controls.FileEditControl();
            this.labelXYZFile = new Ixritra.GX.Controls.LabelControl();
            this.m_panelButtons = new Ixritra.GX.Controls.PanelControl();
            this.m_btnOK = new Ixritra.GX.Controls.ButtonControl();
            this.m_btnCancel = new Ixritra.GX.Controls.ButtonControl();
            this.ini = new Ixritra.GX.Controls.INI(this.components);
            this.m_panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileEditControlXYZFile
            // 
            this.fileEditControlXYZFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.fileEditControlXYZFile.ErrorProviderBuddy = this.labelXYZFile;
            this.fileEditControlXYZFile.FileMustBeWriteable = Ixritra.GX.Controls.FileMustBeWriteableEnum.NotNecessary;
            this.fileEditControlXYZFile.FileOpenSave = Ixritra.GX.Controls.FileOpenSaveEnum.Save;
            this.fileEditControlXYZFile.Filters = new Ixritra.GX.Controls.Helpers.FileFilters[] {
        Ixritra.GX.Controls.Helpers.FileFilters.CSVs};
            this.fileEditControlXYZFile.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.fileEditControlXYZFile.Location = new System.Drawing.Point(89, 9);
            this.fileEditControlXYZFile.Name = "fileEditControlXYZFile";
            this.fileEditControlXYZFile.Size = new System.Drawing.Size(180, 21);
            this.fileEditControlXYZFile.TabIndex = 13;
            // 
            // labelXYZFile
            // 
            this.labelXYZFile.BuddyControl = this.fileEditControlXYZFile;
            this.labelXYZFile.Location = new System.Drawing.Point(14, 12);
            this.labelXYZFile.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.labelXYZFile.Name = "labelXYZFile";
            this.labelXYZFile.Size = new System.Drawing.Size(44, 13);
            this.labelXYZFile.TabIndex = 14;
            this.labelXYZFile.Text = "XYZ File";
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.m_btnCancel);
            this.m_panelButtons.Location = new System.Drawing.Point(0, 50);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.Size = new System.Drawing.Size(273, 47);
            this.m_panelButtons.TabIndex = 12;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.m_btnOK.Location = new System.Drawing.Point(99, 12);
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
            this.m_btnCancel.Location = new System.Drawing.Point(178, 12);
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
            // ini
            // 
            this.ini.GroupName = "SEGY_XYZ_EXPORT";
            this.ini.GSColorParameters = new Ixritra.GX.Controls.GSColorParameter[0];
            this.ini.IntParameters = new Ixritra.GX.Controls.IntParameter[0];
            this.ini.RealParameters = new Ixritra.GX.Controls.RealParameter[0];
            stringParameter1.BuddyControl = this.fileEditControlXYZFile;
            stringParameter1.DefaultValue = "";
            stringParameter1.HelpDescription = "(none)";
            stringParameter1.Name = "XYZ_FILENAME_STRING";
            this.ini.StringParameters = new Ixritra.GX.Controls.StringParameter[] {
        stringParameter1};
            // 
            // SegyToXYZ
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(273, 97);
            this.Controls.Add(this.labelXYZFile);
            this.Controls.Add(this.fileEditControlXYZFile);
            this.Controls.Add(this.m_panelButtons);
            this.HelpTopicID = "segyreader.segy_welcome";
            this.Name = "SegyToXYZ";
            this.Text = "SEG-Y To XYZ  Export";
            this.m_panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }

}
