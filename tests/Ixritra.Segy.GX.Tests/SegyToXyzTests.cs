/*
 * Runs the SegyToXYZ export end to end, mostly through the example's Main with settings passed as
 * arguments, and compares the written text file with values recomputed from TestData's formulas.
 * The cases cover trace and sample windowing, both sample formats and both byte orders, a
 * comma-decimal culture, a trace lying past 2 GB, the coordinate scalar, the dialog's OK and
 * Cancel, and an empty output name. The constructor clears the shared settings first, so one
 * case's file names can't leak into the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Ixritra.GX.Controls;
using Ixritra.Segy.Core;
using Ixritra.Segy.GX.Export;
using Xunit;

namespace Ixritra.Segy.GX.Tests
{
    public class SegyToXyzTests
    {
        public SegyToXyzTests()
        {
            // Also makes the host scripted, so Run writes without showing its dialog unless a test
            // switches interactive mode on.
            TestData.ResetHost();
        }

        /// <summary>
        /// Rows keep decimal points under a culture whose decimal separator is a comma.
        /// </summary>
        [Theory]
        [InlineData(1, true, "")]
        [InlineData(5, false, "de-DE")]
        public void Run_WritesARowForEachWindowedSampleOfEachWindowedTrace(int format, bool bigEndian, string culture)
        {
            string folder = TestData.NewFolder();
            string segy = TestData.WriteSegy(folder, 5, 6, format, bigEndian);
            string xyz = Path.Combine(folder, "out.xyz");
            CultureInfo current = CultureInfo.CurrentCulture;
            // The empty name selects the invariant culture. The previous culture is restored in
            // finally, so a failing run doesn't leave de-DE in place for later tests.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Tuple<int, string> result;
            try
            {
                // --traces 2 5 2 keeps traces 2 and 4 (1-based), and --samples 1 5 2 keeps samples
                // 1, 3 and 5 (0-based), which gives six data rows.
                result = TestData.RunExample("SegyToXYZ", segy, "--traces", "2", "5", "2", "--samples", "1", "5", "2", "SEGY_XYZ_EXPORT.XYZ_FILENAME_STRING=" + xyz);
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
            }

            Assert.Equal(0, result.Item1);
            List<string> expected = new List<string> { "//X,Y,Z,Value" };
            foreach (int trace in new[] { 2, 4 })
            {
                for (int step = 0; step < 3; step++)
                {
                    // Coordinates are scaled by 0.01 for the default scalar of -100, and Z is the
                    // sample index times the 2 ms interval. Trace 2 at step 0 gives
                    // 100.02,200.02,2,201.25.
                    expected.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", TestData.RecX(trace) * 0.01, TestData.RecY(trace) * 0.01, (1 + 2 * step) * 2.0, TestData.Sample(trace, 1 + 2 * step)));
                }
            }
            Assert.Equal(expected, File.ReadAllLines(xyz));
        }

        [Fact]
        public void TracePast2GB_IsReadFromItsOwnPosition()
        {
            string folder = TestData.NewFolder();
            string xyz = Path.Combine(folder, "out.xyz");

            // Each trace holds one sample, or 244 bytes, so trace 9000000 starts at 3600 + 8999999
            // * 244 = 2196003356, past the 2147483647 an int can hold. That trace is a copy of
            // trace 1, hence the expected values.
            var result = TestData.RunExample("SegyToXYZ", TestData.WriteSegyPast2GB(folder, 9000000), "--traces", "9000000", "9000000", "1", "SEGY_XYZ_EXPORT.XYZ_FILENAME_STRING=" + xyz);

            Assert.Equal(0, result.Item1);
            Assert.Equal(string.Format(CultureInfo.InvariantCulture, "{0},{1},0,{2}", TestData.RecX(1) * 0.01, TestData.RecY(1) * 0.01, TestData.Sample(1, 0)), File.ReadAllLines(xyz)[1]);
        }

        [Theory]
        [InlineData(0, 1.0)]
        [InlineData(10, 10.0)]
        public void CoordinateScalar_NegativeDividesZeroIsOnePositiveMultiplies(short scalar, double factor)
        {
            string folder = TestData.NewFolder();
            string xyz = Path.Combine(folder, "out.xyz");

            TestData.RunExample("SegyToXYZ", TestData.WriteSegy(folder, 1, 1, scalar: scalar), "SEGY_XYZ_EXPORT.XYZ_FILENAME_STRING=" + xyz);

            // The -100 case is covered by the windowing test above. Here 0 must leave 10001 as it
            // is, and 10 must give 100010.
            Assert.StartsWith(string.Format("{0},{1},", TestData.RecX(1) * factor, TestData.RecY(1) * factor), File.ReadAllLines(xyz)[1]);
        }

        [Fact]
        public void Interactive_OkExportsToTheTypedNameAndStoresIt_CancelExportsNothing()
        {
            string folder = TestData.NewFolder();
            SegyReader reader = new SegyReader(TestData.WriteSegy(folder, 2, 2));
            string stored = Path.Combine(folder, "stored.xyz");
            string typed = Path.Combine(folder, "typed.xyz");
            string cancelled = Path.Combine(folder, "cancelled.xyz");
            CSYS.SetString("SEGY_XYZ_EXPORT", "XYZ_FILENAME_STRING", stored);
            // Interactive mode makes Run show the dialog, and the Shown handler below fills in the
            // name and presses the button.
            CSYS.SetInteractive(1);
            string shown = null;

            foreach (string button in new[] { "m_btnOK", "m_btnCancel" })
            {
                using (SegyToXYZ export = new SegyToXYZ { SegyReader = reader })
                {
                    export.Shown += (s, e) =>
                    {
                        FileEditControl file = TestData.Find<FileEditControl>(export, "fileEditControlXYZFile");
                        // Only the first dialog's initial text is kept, and it must be the stored
                        // setting.
                        shown = shown ?? file.Text;
                        file.Text = button == "m_btnOK" ? typed : cancelled;
                        TestData.Find<Button>(export, button).PerformClick();
                    };
                    export.Run();
                }
            }

            string setting = "";
            CSYS.GtString("SEGY_XYZ_EXPORT", "XYZ_FILENAME_STRING", ref setting);
            Assert.Equal(stored, shown);
            // OK replaced the stored name with the typed one, and Cancel did not store its own
            // name.
            Assert.Equal(typed, setting);
            // One header row plus 2 traces times 2 samples.
            Assert.Equal(5, File.ReadAllLines(typed).Length);
            Assert.False(File.Exists(stored) || File.Exists(cancelled));
        }

        [Fact]
        public void EmptyFileName_StopsWithAMessageAndWritesNothing()
        {
            string folder = TestData.NewFolder();

            var result = TestData.RunExample("SegyToXYZ", TestData.WriteSegy(folder, 2, 2), "SEGY_XYZ_EXPORT.XYZ_FILENAME_STRING=");

            Assert.Equal(1, result.Item1);
            Assert.Contains("XYZ File: A file name is required.", result.Item2);
            // The folder still holds only data.sgy.
            Assert.Single(Directory.GetFiles(folder));
        }
    }
}
