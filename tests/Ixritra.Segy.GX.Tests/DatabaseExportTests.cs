/*
 * Tests the SEG-Y-to-database export end to end: each test builds input with TestData, runs
 * IxritraDB either through RunExample with command-line style arguments and SECTION.KEY=value
 * settings or through the dialog via RunInteractive, then reads lines and channels back from the
 * written database. Settings carry over from one run to the next, so the constructor resets the
 * host before every test and RunInteractive seeds the output path before the form is shown.
 * Channel values are compared at float precision through AssertChannel. The 3D tests export from
 * the index database that Write3D leaves in the folder, and the last test drives
 * Segy3DExportHelper on that index directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Ixritra.Segy.Core;
using Ixritra.Segy.GX.Export;
using Xunit;

namespace Ixritra.Segy.GX.Tests
{
    public class DatabaseExportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test and no
        /// setting stored by one test reaches the next.
        /// </summary>
        public DatabaseExportTests()
        {
            TestData.ResetHost();
        }

        [Fact]
        public void Export2D_WritesXYAndSamplesOfTheWindowedDecimatedTraces()
        {
            string folder = TestData.NewFolder();
            string gdb = folder + "\\out.gdb";

            // "--traces 2 7 2" asks for traces 2 to 7 in steps of 2, which the expectations read
            // as traces 2, 4 and 6; "--samples 1 4 1" keeps samples 1 to 4 of each, so Samples
            // holds 3 × 4 = 12 values, trace by trace.
            var result = TestData.RunExample("IxritraDB", TestData.WriteSegy(folder, 7, 5), "--traces", "2", "7", "2", "--samples", "1", "4", "1", "SEGY_EXPORT_GDB.GDB_FILE=" + gdb);

            Assert.Equal(0, result.Item1);
            Assert.Equal(new[] { "L1" }, TestData.Lines(gdb));
            int[] traces = { 2, 4, 6 };
            // X and Y are the CDP coordinates times 0.01, the effect of the ScalarForCoordinates
            // of -100 that the AllFields test checks: a negative SEG-Y coordinate scalar divides.
            AssertChannel(traces.Select(t => TestData.CdpX(t) * 0.01), gdb, "L1", "X");
            AssertChannel(traces.Select(t => TestData.CdpY(t) * 0.01), gdb, "L1", "Y");
            AssertChannel(traces.SelectMany(t => Enumerable.Range(1, 4).Select(s => (double)TestData.Sample(t, s))), gdb, "L1", "Samples");
        }

        [Fact]
        public void Export2D_ReadsATracePast2GBFromItsOwnPosition()
        {
            string folder = TestData.NewFolder();
            string gdb = folder + "\\out.gdb";

            // Trace 9000000 is asked for, yet the expected values are those of TestData's trace 1,
            // so the input is expected to hold that trace's data at the far position.
            var result = TestData.RunExample("IxritraDB", TestData.WriteSegyPast2GB(folder, 9000000), "--traces", "9000000", "9000000", "1", "SEGY_EXPORT_GDB.GDB_FILE=" + gdb);

            Assert.Equal(0, result.Item1);
            AssertChannel(new[] { TestData.CdpX(1) * 0.01 }, gdb, "L1", "X");
            AssertChannel(new double[] { TestData.Sample(1, 0) }, gdb, "L1", "Samples");
        }

        [Fact]
        public void AllFields_EachChannelHoldsItsOwnFieldsValues()
        {
            string gdb = RunInteractive(TestData.WriteSegy(TestData.NewFolder(), 3, 2), export => TestData.Find<RadioButton>(export, "radioButtonAll").Checked = true);

            int[] traces = { 1, 2, 3 };
            // Both scalars read -100 on every trace; the receiver location channels keep their
            // stored values unscaled, while X and Y hold the CDP coordinates divided by 100.
            AssertChannel(traces.Select(t => -100.0), gdb, "L1", "SourceGroupScalar");
            AssertChannel(traces.Select(t => -100.0), gdb, "L1", "ScalarForCoordinates");
            AssertChannel(traces.Select(t => (double)TestData.RecX(t)), gdb, "L1", "RecGruopLocationX");
            AssertChannel(traces.Select(t => (double)TestData.RecY(t)), gdb, "L1", "RecGruopLocationY");
            AssertChannel(traces.Select(t => TestData.CdpX(t) * 0.01), gdb, "L1", "X");
            AssertChannel(traces.Select(t => TestData.CdpY(t) * 0.01), gdb, "L1", "Y");
            AssertChannel(traces.SelectMany(t => new double[] { TestData.Sample(t, 0), TestData.Sample(t, 1) }), gdb, "L1", "Samples");
        }

        [Fact]
        public void SelectedFields_AreWrittenWithXAndY_AndSelectedAgainOnTheNextRun()
        {
            string segy = TestData.WriteSegy(TestData.NewFolder(), 2, 2);
            string[] fields = { "RecGruopLocationY", "Samples" };

            // Only RecGruopLocationY and Samples are chosen, yet X and Y are still expected in the
            // database.
            string gdb = RunInteractive(segy, export =>
            {
                TestData.Find<RadioButton>(export, "radioButtonSelectFields").Checked = true;
                ListBox list = TestData.Find<ListBox>(export, "listBoxTraceFields");
                list.ClearSelected();
                foreach (string field in fields)
                {
                    list.SetSelected(list.Items.IndexOf(field), true);
                }
            });
            List<string> selectedNextRun = null;
            // A second run, closed with Cancel, only reads back which fields the dialog
            // preselects; the selection stored by the OK run must reappear in the same order.
            RunInteractive(segy, export => selectedNextRun = TestData.Find<ListBox>(export, "listBoxTraceFields").SelectedItems.Cast<string>().ToList(), "m_btnCancel");

            AssertChannel(new double[] { TestData.RecY(1), TestData.RecY(2) }, gdb, "L1", "RecGruopLocationY");
            AssertChannel(new[] { TestData.CdpX(1) * 0.01, TestData.CdpX(2) * 0.01 }, gdb, "L1", "X");
            AssertChannel(new[] { TestData.CdpY(1) * 0.01, TestData.CdpY(2) * 0.01 }, gdb, "L1", "Y");
            AssertChannel(new double[] { TestData.Sample(1, 0), TestData.Sample(1, 1), TestData.Sample(2, 0), TestData.Sample(2, 1) }, gdb, "L1", "Samples");
            // The unselected receiver X field must not appear as a channel in the database text.
            Assert.DoesNotContain("CHAN RecGruopLocationX", File.ReadAllText(gdb));
            Assert.Equal(fields, selectedNextRun);
        }

        [Fact]
        public void UnwritableOutput_IsRefusedWithAMessageAndNothingWritten()
        {
            string folder = TestData.NewFolder();

            // The folder "missing" does not exist, and the path mixes / and \ separators.
            var result = TestData.RunExample("IxritraDB", TestData.WriteSegy(folder, 2, 2), "SEGY_EXPORT_GDB.GDB_FILE=" + folder + "/missing/sub\\out.gdb");

            Assert.Equal(1, result.Item1);
            Assert.StartsWith("Output GDB File: ", result.Item2);
            // The one entry left in the folder is expected to be the SEG-Y input: neither the
            // database nor the missing folders may be created.
            Assert.Single(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void LinesRequired_AddsALineForEachFullSizeCap()
        {
            SegyReader reader = new SegyReader(TestData.WriteSegy(TestData.NewFolder(), 1, 1));
            // Samples 0 to 2047 are 2048, and keeping every second one leaves 1024 per trace.
            reader.Traces.Samples.WindowingEnd = 2047;
            reader.Traces.Samples.DecimationFactor = 2;
            IxritraDB export = new IxritraDB { SegyReader = reader };

            // 1024 four-byte samples a trace: 65536 traces fill the 16384 * 16384 byte cap.
            Assert.Equal(1, export.GetGDBLinesRequried(65535));
            // A count that exactly fills the cap already needs a second line, so reaching the cap
            // is enough to add one.
            Assert.Equal(2, export.GetGDBLinesRequried(65536));
        }

        [Fact]
        public void Export3D_WritesEveryIndexedInlineAndCrossline_MaskedBinsAsDummies()
        {
            string folder = TestData.NewFolder();
            // Two inlines by three crosslines with two samples a trace; the expectations treat the
            // bin at inline 11, crossline 21 as masked out of the index.
            string segy = TestData.Write3D(folder, new[] { 10, 11 }, new[] { 20, 21, 22 }, 2, 11, 21);
            string gdb = folder + "\\out.gdb";

            var result = TestData.RunExample("IxritraDB", segy, "--3d", "SEGY_EXPORT_GDB.GDB_FILE=" + gdb);

            Assert.Equal(0, result.Item1);
            Assert.Equal(new[] { "L10", "L11" }, TestData.Lines(gdb));
            AssertChannel(new[] { TestData.X(10, 20), TestData.X(10, 21), TestData.X(10, 22) }, gdb, "L10", "X");
            // Y repeats the crossline number in this data, and the masked bin gives the dummy
            // -1e32 in place of a value.
            AssertChannel(new[] { 20.0, -1e32, 22.0 }, gdb, "L11", "Y");
            // Traces are counted inline by inline, so inline 11 holds traces 4 to 6; the masked
            // trace 5 gives two dummies, one per sample.
            AssertChannel(new double[] { TestData.Sample(4, 0), TestData.Sample(4, 1), -1e32, -1e32, TestData.Sample(6, 0), TestData.Sample(6, 1) }, gdb, "L11", "Samples");
        }

        [Fact]
        public void Export3D_UnreadableIndex_StopsWithItsErrorAndCommitsNothing()
        {
            string folder = TestData.NewFolder();
            // The index is written with one sample a trace; the mask channel is then named
            // "Missing", which the index does not hold.
            string segy = TestData.Write3D(folder, new[] { 10, 11 }, new[] { 20, 21 }, 1);
            string gdb = folder + "\\out.gdb";

            var result = TestData.RunExample("IxritraDB", segy, "--3d", "SEGY_USER_CONFIG.INDEX_GDB_MASK_CHANNEL_STRING=Missing", "SEGY_EXPORT_GDB.GDB_FILE=" + gdb);

            Assert.Equal(1, result.Item1);
            Assert.StartsWith("No channel symbol 0 in ", result.Item2);
            Assert.Empty(TestData.Lines(gdb));
        }

        [Fact]
        public void Export3D_KeepsOnlyTheWindowedInlinesAndCrosslines()
        {
            string folder = TestData.NewFolder();
            string segy = TestData.Write3D(folder, new[] { 10, 11, 12, 13 }, new[] { 20, 21, 22, 23, 24 }, 1);
            string gdb = folder + "\\out.gdb";
            // Inlines 11 to 13 in steps of 2 and crosslines 21 to 23 in steps of 2 leave inlines
            // 11 and 13 and crosslines 21 and 23.
            TestData.Window3D(11, 13, 2, 21, 23, 2);

            TestData.RunExample("IxritraDB", segy, "--3d", "SEGY_EXPORT_GDB.GDB_FILE=" + gdb);

            Assert.Equal(new[] { "L11", "L13" }, TestData.Lines(gdb));
            AssertChannel(new[] { TestData.X(13, 21), TestData.X(13, 23) }, gdb, "L13", "X");
            // With five crosslines a line, inline 11 holds traces 6 to 10, so crosslines 21 and 23
            // are traces 7 and 9.
            AssertChannel(new double[] { TestData.Sample(7, 0), TestData.Sample(9, 0) }, gdb, "L11", "Samples");
        }

        [Fact]
        public void Helper_WindowsTheInlinesAndMeasuresTheCrosslineSpan()
        {
            string folder = TestData.NewFolder();
            // Eleven inlines, 100 to 110, by six crosslines, 20 to 25.
            TestData.Write3D(folder, Enumerable.Range(100, 11).ToArray(), new[] { 20, 21, 22, 23, 24, 25 }, 1);
            Segy3DExportHelper helper = new Segy3DExportHelper();
            using (CDB index = CDB.OpenReadOnly(Path.Combine(folder, "index.gdb"), "SUPER", ""))
            {
                List<string> lines = helper.CreateLineList(index);
                int start = -1, end = -1;
                // Unwindowed with step 1, start is column 0 and end is 6, one past the last
                // column, and all 6 columns count.
                Assert.Equal(6, helper.GetMaxColumnIndex(index, lines, 1, ref start, ref end));
                Assert.Equal(new[] { 0, 6 }, new[] { start, end });

                TestData.Window3D(102, 106, 2, 21, 24, 2);
                helper.ApplyInlineWindowing(ref lines);
                Assert.Equal(new[] { "L102", "L104", "L106" }, lines);
                // Crosslines 21 to 24 map to columns 1 to 4, so end is 5; stepping by 2 from
                // column 1 keeps columns 1 and 3, giving 2.
                Assert.Equal(2, helper.GetMaxColumnIndex(index, lines, 2, ref start, ref end));
                Assert.Equal(new[] { 1, 5 }, new[] { start, end });

                // An end of 99, past the last crossline, is clipped to end 6, and columns 1, 3 and
                // 5 give 3.
                TestData.Window3D(102, 106, 2, 21, 99, 2);
                Assert.Equal(3, helper.GetMaxColumnIndex(index, lines, 2, ref start, ref end));
                Assert.Equal(new[] { 1, 6 }, new[] { start, end });
            }
        }

        private static string RunInteractive(string segy, Action<IxritraDB> choose, string button = "m_btnOK")
        {
            // The database goes next to the SEG-Y, and its path is seeded as the GDB_FILE setting
            // so the form starts with it as the output file.
            string gdb = Path.GetDirectoryName(segy) + "\\out.gdb";
            CSYS.SetString("SEGY_EXPORT_GDB", "GDB_FILE", gdb);
            // Interactive mode is set so the form is shown; its Shown handler then applies the
            // choice and clicks the button, so no user is needed.
            CSYS.SetInteractive(1);
            using (IxritraDB export = new IxritraDB { SegyReader = new SegyReader(segy) })
            {
                export.Shown += (s, e) =>
                {
                    choose(export);
                    TestData.Find<Button>(export, button).PerformClick();
                };
                export.Run();
            }
            return gdb;
        }

        /// <summary>
        /// Compares the channel's values to float precision.
        /// </summary>
        private static void AssertChannel(IEnumerable<double> expected, string gdb, string line, string channel)
        {
            // Casting both sides to float lets a double expectation such as CdpX(t) * 0.01 match a
            // stored value that differs from it only past float precision.
            Assert.Equal(expected.Select(v => (float)v), TestData.Channel(gdb, line, channel).Select(v => (float)v));
        }
    }
}
