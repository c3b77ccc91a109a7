/*
 * Runs a real profiling pass: the engine starts /bin/sh, which waits a second and writes a new
 * file in the roaming application-data folder, while the test writes a new registry key. After the
 * child exits and analysis stops, the test checks the recorded process and that both changes reach
 * the generated config lines. Unique names keep the changes out of the baseline snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ApplicationProfiler.Data;
using ApplicationProfiler.Model;
using ApplicationProfiler.Rules;
using Microsoft.Win32;
using Xunit;

namespace ApplicationProfiler.Tests
{
    public class ProfilingTests
    {
        [Fact]
        public void ProfilesWhatAProgramChanges()
        {
            string settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Directory.CreateDirectory(settingsFolder);
            string settings = Path.Combine(settingsFolder, "profiled-" + Guid.NewGuid() + ".ini");
            string key = "Software\\ProfiledApp-" + Guid.NewGuid();

            ApplicationProfilerEngine engine = new ApplicationProfilerEngine();
            // The one-second sleep keeps the analysis running while the test writes the registry
            // key below.
            engine.AnalyzedApplication = AnalyzedApplication.Construct("/bin/sh", "-c \"sleep 1; echo x > '" + settings + "'\"", "", true);
            try
            {
                engine.StartAnalysis();
                Assert.True(engine.IsAnalysisRunning);
                // Written by the test rather than the child; it is recorded because it appears
                // between the two snapshots.
                using (RegistryKey written = Registry.CurrentUser.CreateSubKey(key))
                {
                    written.SetValue("Size", 2);
                }
                // Polls until the child process has exited.
                while (engine.IsAnalysisRunning)
                    Thread.Sleep(50);
                engine.StopAnalysis();
            }
            finally
            {
                // With false, a missing key is ignored.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            File.Delete(settings);

            Assert.NotEqual(0, engine.AnalyzedApplication.Pid);
            Assert.Equal("/bin/sh", engine.Storage.ProcessEvents[0].Path);

            Document document = new Document();
            document.RootApplication = engine.AnalyzedApplication;
            document.ProfilingResults = engine.Storage;
            List<string> lines = document.ConstructView(new Options()).FlexConfigFile_Ini;

            // The new file lies in no folder that was itself recorded, so it is listed as a single
            // file.
            Assert.Contains(settings, lines);
            // Mono's registry keeps key names in lower case.
            Assert.Contains(lines, line => line.Equals("HKCU\\" + key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
