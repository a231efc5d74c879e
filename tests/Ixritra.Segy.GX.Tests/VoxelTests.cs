/*
 * Tests the "Voxel" example's export of a small 3D SEG-Y survey. The constructor writes the survey
 * and the voxel geometry settings before each test, and a test may add its own settings on top.
 * Each test then runs the example through TestData.RunExample and checks either the exit code and
 * message, or the voxel header and columns read back by Export.
 */
using System.IO;
using System.Linq;
using GeoEngine.Core.GXNet;
using Xunit;

namespace Ixritra.Segy.GX.Tests
{
    public class VoxelTests
    {
        private readonly string folder = TestData.NewFolder();
        private readonly string segy;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh folder, survey and
        /// settings.
        /// </summary>
        public VoxelTests()
        {
            TestData.ResetHost();
            // Three inline numbers and four crossline numbers give the 3 by 4 grid seen in SIZE.
            // With no sample options, each trace yields five Z samples.
            segy = TestData.Write3D(folder, new[] { 10, 11, 12 }, new[] { 20, 21, 22, 23 }, 5, 11, 22);
            string[] settings = { "VOXEL_ORIGIN_X_DOUBLE=100", "VOXEL_ORIGIN_Y_DOUBLE=200", "VOXEL_ROTATION_DOUBLE=30" };
            foreach (string setting in settings)
            {
                // Each entry is split at '=' into a key and a value under the selection group.
                CSYS.SetString("SEGY_USER_SELECTION", setting.Split('=')[0], setting.Split('=')[1]);
            }
            // These spacings appear as the first two CELL values. Reversed orientation swaps them,
            // and a window skip of 2 doubles them.
            CSYS.SetString("SEGY_USER_CONFIG", "VOXEL_INLINE_SAMPLE_INTERVAL_DOUBLE", "25");
            CSYS.SetString("SEGY_USER_CONFIG", "VOXEL_CROSSLINE_SAMPLE_INTERVAL_DOUBLE", "12.5");
        }

        [Fact]
        public void Run_WritesEachTraceReversedInZ_WithTheSettingsGeometry()
        {
            // These options give two Z cells of height 4. Each column holds source samples 3 then
            // 1, the reverse of reading order.
            var voxel = Export("--samples", "1", "4", "2");

            Assert.Equal("3 4 2", voxel.Item1["SIZE"]);
            Assert.Equal("0 0 -6", voxel.Item1["ORIGIN"]);
            Assert.Equal("25 12.5 4", voxel.Item1["CELL"]);
            Assert.EndsWith("VIEW3D 100 200 0 0 0 30 1 1 1", voxel.Item1["PROJECTION"]);
            Assert.Equal(new[] { 3, 1 }.Select(s => TestData.Sample(6, s)), voxel.Item2["1 1"]);
            Assert.Equal(new[] { 3, 1 }.Select(s => TestData.Sample(12, s)), voxel.Item2["2 3"]);
            // A column with no trace is filled with -1e32 in every Z cell.
            Assert.Equal(Enumerable.Repeat(-1e32f, 2), voxel.Item2["1 2"]);
        }

        [Fact]
        public void ReversedOrientation_SwapsRowsAndColumnsAndCellSizes_AndTurnsTheRotation()
        {
            // With this orientation the rotation 30 becomes -60, and rows and columns trade
            // places.
            CSYS.SetString("SEGY_USER_CONFIG", "SEGY_3D_SURVEY_ORIENTATION_INT", "1");

            var voxel = Export();

            Assert.Equal("4 3 5", voxel.Item1["SIZE"]);
            Assert.Equal("12.5 25 2", voxel.Item1["CELL"]);
            Assert.EndsWith("VIEW3D 100 200 0 0 0 -60 1 1 1", voxel.Item1["PROJECTION"]);
            Assert.Equal(new[] { 4, 3, 2, 1, 0 }.Select(s => TestData.Sample(8, s)), voxel.Item2["3 1"]);
        }

        [Fact]
        public void Windowing_KeepsTheWindowedLinesAndColumns_AndScalesTheCellsBySkip()
        {
            // Keeping inlines 10 and 12 and crosslines 21 and 23 with a skip of 2 leaves a 2 by 2
            // grid, so the cells become 25*2=50 and 12.5*2=25.
            TestData.Window3D(10, 12, 2, 21, 23, 2);

            var voxel = Export();

            Assert.Equal("2 2 5", voxel.Item1["SIZE"]);
            Assert.Equal("0 0 -8", voxel.Item1["ORIGIN"]);
            Assert.Equal("50 25 2", voxel.Item1["CELL"]);
            Assert.Equal(new[] { 4, 3, 2, 1, 0 }.Select(s => TestData.Sample(12, s)), voxel.Item2["1 1"]);
        }

        [Fact]
        public void UnwritableVoxelName_IsRefusedWithAMessageAndNothingWritten()
        {
            // The target sits under a folder that does not exist, and the path mixes both
            // separator styles.
            var result = TestData.RunExample("Voxel", segy, "--3d", "SEGY_EXPORT_VOXEL.VOXEL_FILE=" + folder + "/missing/sub\\out.vox");

            Assert.Equal(1, result.Item1);
            Assert.StartsWith("Output Voxel File: ", result.Item2);
            // The entry count stays at two, so no voxel was added.
            Assert.Equal(2, Directory.GetFileSystemEntries(folder).Length);
        }

        [Fact]
        public void UnreadableIndex_StopsWithItsErrorAndWritesNoVoxel()
        {
            string voxel = folder + "\\out.vox";

            var result = TestData.RunExample("Voxel", segy, "--3d", "SEGY_USER_CONFIG.INDEX_GDB_MASK_CHANNEL_STRING=Missing", "SEGY_EXPORT_VOXEL.VOXEL_FILE=" + voxel);

            Assert.Equal(1, result.Item1);
            Assert.StartsWith("No channel symbol 0 in ", result.Item2);
            Assert.False(File.Exists(voxel));
        }

        [Fact]
        public void VoxelLargerThanTheFreeSpace_IsRefused()
        {
            string index = Path.Combine(folder, "large.gdb");
            // Writes a text index with one channel, 10000 lines and 10000 values for L1, so the
            // voxel needs far more space than is free.
            File.WriteAllLines(index, new[] { "CHAN CrossLine 3 1" }.Concat(Enumerable.Range(1, 10000).Select(i => "LINE L" + i + " 0"))
                .Concat(new[] { "DATA L1 CrossLine 10000" }).Concat(Enumerable.Range(1, 10000).Select(i => i.ToString())));
            string large = TestData.WriteSegy(TestData.NewFolder(), 0, 65535);
            System.Tuple<int, string> result;
            // After ten seconds the timer closes every open form, so a prompt cannot block the
            // run.
            using (System.Windows.Forms.Timer safety = new System.Windows.Forms.Timer { Interval = 10000 })
            {
                // Answers a box that asks whether to go on, should the export get that far.
                safety.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList().ForEach(f => f.Close());
                safety.Start();
                result = TestData.RunExample("Voxel", large, "--3d", "SEGY_USER_CONFIG.INDEX_GDB_STRING=" + index, "SEGY_EXPORT_VOXEL.VOXEL_FILE=" + folder + "\\out.vox");
            }

            Assert.Equal(1, result.Item1);
            Assert.StartsWith("Output Voxel File: Not enough space on the dirve to create file. Requried 24999618 MB available ", result.Item2);
        }

        /// <summary>
        /// Fails the test unless the run exits with 0. It returns the header fields by name and the
        /// Z values of each column keyed as "row column".
        /// </summary>
        private System.Tuple<System.Collections.Generic.Dictionary<string, string>, System.Collections.Generic.Dictionary<string, float[]>> Export(params string[] options)
        {
            string voxel = folder + "\\out.vox";
            var result = TestData.RunExample(new[] { "Voxel", segy, "--3d", "SEGY_EXPORT_VOXEL.VOXEL_FILE=" + voxel }.Concat(options).ToArray());
            Assert.Equal(0, result.Item1);
            return TestData.ReadVoxel(voxel);
        }
    }
}
