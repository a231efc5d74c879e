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
                // Up to 10 s for a tick to give the time left in that unit.
                Func<string, string> waitForUnit = unit =>
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    string text;
                    while (!(text = (string)form.Invoke((Func<string>)(() => label.Text))).EndsWith(unit + ".") && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(50);
                    }
                    return text;
                };
                form.BackgroundWorker.DoWork += (s, e) =>
                {
                    form.BackgroundWorker.ReportProgress(50, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.SubTask, TaskLabel = "Reading data" });
                    form.BackgroundWorker.ReportProgress(150, new BackgroundWorkerForm.ProgressInfo { TaskType = ProgressType.MainTask, TaskLabel = "Reading line 1 of 2" });
                    timeLeft[0] = waitForUnit(" seconds");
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

            // Half done, the total is under a minute: seconds. At 1% a tick later it is 100 s or more.
            Assert.Matches(@"^Time remaining:\d+ seconds\.$", timeLeft[0]);
            Assert.Matches(@"^Time remaining:\d+ minutes\.$", timeLeft[1]);
        }
    }
}
