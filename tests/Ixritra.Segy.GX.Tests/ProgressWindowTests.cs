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
                    while (!form.isCanceled && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(10);
                    }
                    sawCancel = form.isCanceled;
                };
                form.Shown += (s, e) => TestData.Find<Button>(form, "btnCancel").PerformClick();
                form.BackgroundWorker.RunWorkerAsync();

                form.ShowDialog();

                Assert.False(form.Visible);
                Assert.True(SpinWait.SpinUntil(() => sawCancel, 5000));
            }
        }

        [Fact]
        public void Progress_MovesTheBarsAndLabels_AndTheTimeLeftTakesItsUnitFromTheEstimatedTotal()
        {
            string[] timeLeft = new string[2];
            using (BackgroundWorkerForm form = new BackgroundWorkerForm())
            {
                Label label = TestData.Find<Label>(form, "labelEstimateCompletionTime");
                form.BackgroundWorker.DoWork += (s, e) =>
                {
                    Thread.Sleep(1000);
                    form.BackgroundWorker.ReportProgress(150, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.MainTask, TaskLabel = "Reading line 1 of 2" });
                    form.BackgroundWorker.ReportProgress(50, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.SubTask, TaskLabel = "Reading data" });
                    Thread.Sleep(1100);
                    timeLeft[0] = (string)form.Invoke((Func<string>)(() => label.Text));
                    form.BackgroundWorker.ReportProgress(1, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.SubTask });
                    Thread.Sleep(1100);
                    timeLeft[1] = (string)form.Invoke((Func<string>)(() => label.Text));
                };
                form.BackgroundWorker.RunWorkerAsync();

                form.ShowDialog();

                Assert.Equal(100, form.progressBarMainTask.Value);
                Assert.Equal("Reading line 1 of 2", form.labelMainTask.Text);
                Assert.Equal(1, form.progressBarSubTask.Value);
                Assert.Equal("Reading data", form.labelSubTask.Text);
            }

            // Half done at the first tick 1-2.2 s in: 1 or 2 s left of a 2-5 s total. At 1% 2.1-3.3 s
            // in, the 210-330 s total is given in minutes: 3 to 5 left.
            Assert.Matches(@"^Time remaining:[12] seconds\.$", timeLeft[0]);
            Assert.Matches(@"^Time remaining:[345] minutes\.$", timeLeft[1]);
        }
    }
}
