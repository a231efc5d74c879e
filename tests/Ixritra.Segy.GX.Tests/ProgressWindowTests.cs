/*
 * Drives BackgroundWorkerForm through its modal loop. Each test wires up DoWork and the Shown
 * event, starts the worker, blocks in ShowDialog until the window closes, and then checks the
 * form's state. Shown fires once the window is displayed, so any click or start done there happens
 * inside the dialog's message loop. Worker code that reads controls goes through form.Invoke,
 * because the controls belong to the thread that runs ShowDialog. The polling loops stop after
 * about 10 s, so a flag that never flips or a label that never changes fails the test instead of
 * hanging it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ProgressType = Ixritra.Segy.GX.BackgroundWorkerForm.ProgressInfo.ProgressType;

namespace Ixritra.Segy.GX.Tests
{
    public class ProgressWindowTests
    {
        public ProgressWindowTests()
        {
            // Clears the shared settings and installs a WinForms synchronization context, so the
            // worker's progress and completion events are posted back to this thread and run
            // inside ShowDialog's loop.
            TestData.ResetHost();
        }

        [Fact]
        public void CancelButton_ReachesTheRunningWorkAndClosesTheWindow()
        {
            bool sawCancel = false;
            using (BackgroundWorkerForm form = new BackgroundWorkerForm())
            {
                form.BackgroundWorker.DoWork += (s, e) =>
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    // Polls the form's cancel flag every 10 ms. The 10 s cap ends the work even if
                    // the click never reaches it, and sawCancel then stays false.
                    while (!form.isCanceled && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(10);
                    }
                    sawCancel = form.isCanceled;
                };
                // Clicking from Shown means the click lands while the worker is already running
                // and the dialog is pumping messages.
                form.Shown += (s, e) => TestData.Find<Button>(form, "btnCancel").PerformClick();
                form.BackgroundWorker.RunWorkerAsync();

                form.ShowDialog();

                // sawCancel is written on the worker thread, so the check waits up to 5 s for it
                // rather than reading it once.
                Assert.True(SpinWait.SpinUntil(() => sawCancel, 5000));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelledOrFailedWork_ClosesTheWindow_AndTheErrorIsPassedOn(bool fails)
        {
            Exception error = new InvalidOperationException("Reading failed.");
            using (BackgroundWorkerForm form = new BackgroundWorkerForm())
            using (System.Windows.Forms.Timer safety = new System.Windows.Forms.Timer { Interval = 10000 })
            {
                form.BackgroundWorker.DoWork += (s, e) =>
                {
                    if (fails)
                    {
                        throw error;
                    }
                    e.Cancel = true;
                };
                // Closes the window after 10 s should the finish leave it open.
                safety.Tick += (s, e) => form.Close();
                // Starting both the timer and the worker only once the window is shown keeps the
                // finish from arriving before ShowDialog is running.
                form.Shown += (s, e) =>
                {
                    safety.Start();
                    form.BackgroundWorker.RunWorkerAsync();
                };
                Stopwatch watch = Stopwatch.StartNew();

                form.ShowDialog();

                // Under 10 s means the worker's finish closed the window, not the safety timer.
                Assert.True(watch.ElapsedMilliseconds < 10000);
                // A cancelled run must leave Error null, and a failing run must pass on the very
                // exception object thrown in DoWork.
                Assert.Same(fails ? error : null, form.Error);
            }
        }

        [Fact]
        public void Progress_MovesTheBarsAndLabels_AndTheTimeLeftTakesItsUnitFromWhatRemains()
        {
            string[] timeLeft = new string[2];
            using (BackgroundWorkerForm form = new BackgroundWorkerForm())
            {
                Label label = TestData.Find<Label>(form, "labelEstimateCompletionTime");
                // Up to 10 s for a tick to give the time left in that unit.
                Func<string, string> waitForUnit = unit =>
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    string text;
                    // label.Text is read through form.Invoke because this runs on the worker
                    // thread while the label belongs to the dialog's thread. The loop gives up
                    // after 10 s and returns whatever the label then shows.
                    while (!(text = (string)form.Invoke((Func<string>)(() => label.Text))).EndsWith(unit + ".") && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(50);
                    }
                    return text;
                };
                form.BackgroundWorker.DoWork += (s, e) =>
                {
                    form.BackgroundWorker.ReportProgress(50, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.SubTask, TaskLabel = "Reading data" });
                    // 150 is past the main bar's range, and the assertions below expect the bar to
                    // be held at 100.
                    form.BackgroundWorker.ReportProgress(150, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.MainTask, TaskLabel = "Reading line 1 of 2" });
                    timeLeft[0] = waitForUnit(" seconds");
                    // A sub-task report without a label moves the bar to 1, but per the assertions
                    // it leaves "Reading data" as the label text.
                    form.BackgroundWorker.ReportProgress(1, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.SubTask });
                    timeLeft[1] = waitForUnit(" minutes");
                };
                form.Shown += (s, e) => form.BackgroundWorker.RunWorkerAsync();

                form.ShowDialog();

                Assert.Equal(100, form.progressBarMainTask.Value);
                Assert.Equal("Reading line 1 of 2", form.labelMainTask.Text);
                Assert.Equal(1, form.progressBarSubTask.Value);
                Assert.Equal("Reading data", form.labelSubTask.Text);
            }

            // Half done, as long remains as has passed: seconds. At 1% a tick later 99 times that remains.
            Assert.Matches(@"^Time remaining:\d+ seconds\.$", timeLeft[0]);
            Assert.Matches(@"^Time remaining:\d+ minutes\.$", timeLeft[1]);
        }
    }
}
