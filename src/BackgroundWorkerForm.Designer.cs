namespace Ixritra.Segy.GX
{
    partial class BackgroundWorkerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackgroundWorkerForm));
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBarMainTask = new System.Windows.Forms.ProgressBar();
            this.labelMainTask = new System.Windows.Forms.Label();
            this.buttonRunInBackground = new System.Windows.Forms.Button();
            this.progressBarSubTask = new System.Windows.Forms.ProgressBar();
            this.labelSubTask = new System.Windows.Forms.Label();
            this.timerEstimator = new System.Windows.Forms.Timer(this.components);
            this.labelEstimateCompletionTime = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(340, 143);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBarMainTask
            // 
            this.progressBarMainTask.Location = new System.Drawing.Point(11, 35);
            this.progressBarMainTask.Name = "progressBarMainTask";
            this.progressBarMainTask.Size = new System.Drawing.Size(408, 23);
            this.progressBarMainTask.TabIndex = 4;
            // 
            // labelMainTask
            // 
            this.labelMainTask.Location = new System.Drawing.Point(12, 9);
            this.labelMainTask.Name = "labelMainTask";
            this.labelMainTask.Size = new System.Drawing.Size(408, 23);
            this.labelMainTask.TabIndex = 3;
            this.labelMainTask.Text = "Main Task";
            // 
            // buttonRunInBackground
            // 
            this.buttonRunInBackground.Location = new System.Drawing.Point(231, 143);
            this.buttonRunInBackground.Name = "buttonRunInBackground";
            this.buttonRunInBackground.Size = new System.Drawing.Size(102, 23);
            this.buttonRunInBackground.TabIndex = 6;
            this.buttonRunInBackground.Text = "Run Background";
            this.buttonRunInBackground.UseVisualStyleBackColor = true;
            this.buttonRunInBackground.Visible = false;
            this.buttonRunInBackground.Click += new System.EventHandler(this.buttonRunInBackground_Click);
            // 
            // progressBarSubTask
            // 
            this.progressBarSubTask.Location = new System.Drawing.Point(11, 100);
            this.progressBarSubTask.Name = "progressBarSubTask";
            this.progressBarSubTask.Size = new System.Drawing.Size(408, 23);
            this.progressBarSubTask.TabIndex = 8;
            // 
            // labelSubTask
            // 
            this.labelSubTask.Location = new System.Drawing.Point(12, 74);
            this.labelSubTask.Name = "labelSubTask";
            this.labelSubTask.Size = new System.Drawing.Size(231, 23);
            this.labelSubTask.TabIndex = 7;
            this.labelSubTask.Text = "Sub Task";
            // 
            // timerEstimator
            // 
            this.timerEstimator.Enabled = true;
            this.timerEstimator.Interval = 1000;
            this.timerEstimator.Tick += new System.EventHandler(this.timerEstimator_Tick);
            // 
            // labelEstimateCompletionTime
            // 
            this.labelEstimateCompletionTime.AutoSize = true;
            this.labelEstimateCompletionTime.Location = new System.Drawing.Point(249, 74);
            this.labelEstimateCompletionTime.Name = "labelEstimateCompletionTime";
            this.labelEstimateCompletionTime.Size = new System.Drawing.Size(144, 13);
            this.labelEstimateCompletionTime.TabIndex = 9;
            this.labelEstimateCompletionTime.Text = "Time remaining: Estimating....";
            // 
            // BackgroundWorkerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(431, 176);
            this.Controls.Add(this.labelEstimateCompletionTime);
            this.Controls.Add(this.progressBarSubTask);
            this.Controls.Add(this.labelSubTask);
            this.Controls.Add(this.buttonRunInBackground);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBarMainTask);
            this.Controls.Add(this.labelMainTask);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BackgroundWorkerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Progress";
            this.Load += new System.EventHandler(this.BackgroundWorkerForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.DateTime ProcessStart;

        private bool updateTimeRemaining;

        private System.Windows.Forms.Button btnCancel;

        private System.ComponentModel.BackgroundWorker backgroundWorker;

        public System.Windows.Forms.ProgressBar progressBarMainTask;

        public System.Windows.Forms.Label labelMainTask;

        private System.Windows.Forms.Button buttonRunInBackground;

        public System.Windows.Forms.ProgressBar progressBarSubTask;

        public System.Windows.Forms.Label labelSubTask;

        private System.Windows.Forms.Timer timerEstimator;

        private System.Windows.Forms.Label labelEstimateCompletionTime;
    }
}
