/*
 * Shows the progress of work run on the form's own BackgroundWorker. Progress reports go to
 * OnWorkProgress, which picks the main or sub-task bar and sets updateTimeRemaining. The
 * once-a-second timer then recomputes the remaining time from the sub-task bar and clears the
 * flag. Both handlers take a lock on the form around that shared flag. When the work ends,
 * OnWorkCompleted keeps any exception in Error and closes the window.
 */
using System;
using System.Windows.Forms;


namespace Ixritra.Segy.GX
{
    public partial class BackgroundWorkerForm : Form
    {
        /// <summary>
        /// Passed as the UserState of a progress report. TaskType picks the bar, and a non-empty
        /// TaskLabel replaces that bar's label.
        /// </summary>
        public class ProgressInfo
        {
            public enum ProgressType
            {
                MainTask,
                SubTask
            };

            public string TaskLabel { set; get; }

            public ProgressType TaskType { set; get; }
        };
        /// <summary>
        /// The handlers are attached after InitializeComponent because that call creates
        /// backgroundWorker.
        /// </summary>
        public BackgroundWorkerForm()
        {
            InitializeComponent();

            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(OnWorkCompleted);
            backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(OnWorkProgress);
        }

        /// <summary>
        /// Progress and completion are already handled by the form, so callers only supply the work
        /// side.
        /// </summary>
        public System.ComponentModel.BackgroundWorker BackgroundWorker
        {
            get
            {
                return backgroundWorker;
            }
        }

        /// <summary>
        /// Becomes true once the Cancel button calls CancelAsync; the work has to poll this and
        /// stop by itself.
        /// </summary>
        public bool isCanceled
        {
            get
            {
                return backgroundWorker.CancellationPending;
            }
        }

        /// <summary>
        /// The exception that the work ended with, or null. The window closes on it too, and the
        /// caller passes it on.
        /// </summary>
        public Exception Error { get; private set; }

        private void BackgroundWorkerForm_Load(object sender, EventArgs e)
        {
            // Only a non-modal window offers Run Background, which just minimises it.
            if (this.Modal == false)
            {
                buttonRunInBackground.Visible = true;
            }

            // Elapsed time for the estimate counts from when the form loads, not from when the
            // work starts.
            ProcessStart = DateTime.Now;
        }

        private void OnWorkProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (progressBarMainTask.Visible == false)
            {
                return;
            }
            lock (this)
            {
                // ProgressBar.Maximum stays at its default of 100, and setting Value above it
                // throws, so larger percentages are cut to 100.
                int progress = e.ProgressPercentage;
                if (progress > 100)
                {
                    progress = 100;
                }

                // UserState must be null or a ProgressInfo, or the cast throws. A null state moves
                // only the main bar.
                if (e.UserState != null)
                {
                    ProgressInfo progress_info = (ProgressInfo)(e.UserState);
                    if (progress_info.TaskType == ProgressInfo.ProgressType.MainTask)
                    {
                        progressBarMainTask.Value = progress;
                        // The comparison ignores case, so a new label that differs only in case is
                        // not applied.
                        if (!String.IsNullOrEmpty(progress_info.TaskLabel) && String.Compare(labelMainTask.Text, progress_info.TaskLabel, true) != 0)
                        {
                            labelMainTask.Text = progress_info.TaskLabel;
                        }
                    }
                    else
                    {
                        progressBarSubTask.Value = progress;
                        if (!String.IsNullOrEmpty(progress_info.TaskLabel) && String.Compare(labelSubTask.Text, progress_info.TaskLabel, true) != 0)
                        {
                            labelSubTask.Text = progress_info.TaskLabel;
                        }
                    }
                }
                else
                {
                    progressBarMainTask.Value = progress;
                }

                // Tells the next timer tick that there is fresh progress to estimate from.
                updateTimeRemaining = true;
            }
        }

        private void OnWorkCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Result throws when the work was cancelled or failed, so only a normal finish reads it.
            if (e.Cancelled)
            {
                System.Diagnostics.Trace.WriteLine("Cancled");
            }
            else if (e.Error != null)
            {
                System.Diagnostics.Trace.WriteLine("Worker exception: " + e.Error.ToString());
                Error = e.Error;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Complete - " + e.Result);
            }

            // Runs for cancel, error and success alike.
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            backgroundWorker.CancelAsync();
        }

        private void buttonRunInBackground_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void timerEstimator_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                if (updateTimeRemaining) // only update the estimate after a progress update
                {
                    TimeSpan processed_time = DateTime.Now - ProcessStart;
                    // Only the sub-task bar drives the estimate, and the main bar is ignored.
                    int progress = progressBarSubTask.Value;
                    // Zero is treated as 1 to avoid dividing by zero. At 10 s elapsed the total is
                    // 1000 s and 990 s remain, shown as 16 minutes.
                    if (progress <= 0)
                    {
                        progress++;
                    }
                    double estimated_completion_time = (Math.Ceiling(100 * processed_time.TotalSeconds / progress));

                    // The unit is chosen from what remains. With 120 s total and 30 s elapsed, 90 s
                    // remain and the label reads 90/60 = 1 minute.
                    double remaining_time = estimated_completion_time - processed_time.TotalSeconds;
                    if (remaining_time < 60)
                    {
                        labelEstimateCompletionTime.Text = "Time remaining:" + (int)remaining_time + " seconds.";
                    }
                    else if (remaining_time < (60 * 60))
                    {
                        labelEstimateCompletionTime.Text = "Time remaining:" + (int)(remaining_time / 60) + " minutes.";
                    }
                    else
                    {
                        labelEstimateCompletionTime.Text = "Time remaining:" + (int)(remaining_time / 3600) + " hours.";
                    }

                    // Cleared so that later ticks keep the shown text until another progress
                    // report arrives.
                    updateTimeRemaining = false;
                }
            }
        }
    }
}
