/*
 * Runs the built Exporter as a separate process under mono from its own output folder and checks
 * its exit code and the files it writes. One test exports an archive beside a config file, the
 * other exports the 16-pixel icon of an executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ApplicationProfiler.Tests
{
    /// <summary>
    /// Runs the built Exporter with mono from its own output folder, as a user does.
    /// </summary>
    public class ExporterTests
    {
        /// <summary>
        /// Five levels above the test output folder, the repository root; the Exporter folder and
        /// the test data are found from here.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        static int RunExporter(params string[] args)
        {
            // Each argument is wrapped in quotes so that temporary paths stay whole.
            ProcessStartInfo info = new ProcessStartInfo("mono", "ApplicationProfiler.Exporter.exe " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")));
            info.WorkingDirectory = Path.Combine(Root, "002_ApplicationProfiler/bin/Debug/net48");
            info.UseShellExecute = false;
            using (Process exporter = Process.Start(info))
            {
                // Fails the test after 60 seconds instead of waiting forever.
                Assert.True(exporter.WaitForExit(60000));
                return exporter.ExitCode;
            }
        }

        [Fact]
        public void ExportsThePredefinedSettingsArchiveBesideTheConfig()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "App.ini"), "[IncludeFiles]\r\n");

            Assert.Equal(0, RunExporter("/ExportZip", Path.Combine(folder, "App.ini")));
            // "PK" followed by 5 and 6 is the ZIP end-of-central-directory signature, which is
            // where an archive without entries begins.
            Assert.Equal(new byte[] { (byte)'P', (byte)'K', 5, 6 }, File.ReadAllBytes(Path.Combine(folder, "App.zip")).Take(4));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportsTheSixteenPixelIcon()
        {
            string ico = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ico");
            // The test assembly is the executable whose icon is exported.
            Assert.Equal(0, RunExporter("-exporticon", ico, "-exportexe", typeof(ExporterTests).Assembly.Location));

            // The test data holds a 32x32 image, then a 16x16 one; only the second is written.
            byte[] source = File.ReadAllBytes(Path.Combine(Root, "tests/ApplicationProfiler.Tests/TestData/app.ico"));
            // An icon file has a 6-byte header and 16-byte directory entries, so 22 skips to the
            // second entry, where byte 8 holds the image size and byte 12 the image's offset.
            int size = BitConverter.ToInt32(source, 22 + 8), offset = BitConverter.ToInt32(source, 22 + 12);
            byte[] exported = File.ReadAllBytes(ico);
            File.Delete(ico);
            // Header: reserved 0, type 1 for icon, a count of 1, then width 16 and height 16.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 16, 16 }, exported.Take(8));
            // With one entry, the image data begins at byte 22 and must equal the source's second
            // image.
            Assert.Equal(source.Skip(offset).Take(size), exported.Skip(22));
        }
    }
}
