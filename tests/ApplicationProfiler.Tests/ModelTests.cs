/*
 * Checks the model around a profiling run: parsing and validating command lines, describing an
 * application from its path, with package detection from registry and manifest, the text about how
 * a run finished, and saving and loading a project. The registry test writes under HKCU and
 * removes its key in a finally block.
 */
using System;
using System.IO;
using ApplicationProfiler.Data;
using ApplicationProfiler.Model;
using Microsoft.Win32;
using Xunit;

// The profiling tests snapshot the registry and application-data folders that other tests write.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApplicationProfiler.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The test assembly is a file that exists, for arguments that must name an existing file.
        /// </summary>
        static readonly string ExistingFile = typeof(ModelTests).Assembly.Location;

        [Fact]
        public void ParsesAndValidatesAnUnattendedCommandLine()
        {
            string config = Path.Combine(Path.GetTempPath(), "app.ini");
            // Options match with '-' as well as '/' and in any case; repeated /Parameter values
            // are collected in order.
            Arguments arguments = Arguments.Parse(new[] { "/Exe", ExistingFile, "-FLEXCONFIG", config, "/Parameter", "-a", "/Parameter", "b", "/Deep", "1", "/AutoCloseTimeout", "5" });
            Arguments.Validate(arguments);

            Assert.Equal(ExistingFile, arguments.ExePath);
            Assert.Equal(config, arguments.FlexConfig);
            // FlexConfig can still be changed after validation.
            arguments.FlexConfig = ExistingFile;
            Assert.Equal(ExistingFile, arguments.FlexConfig);
            Assert.Equal(new[] { "-a", "b" }, arguments.Parameters);
            Assert.Equal(5, arguments.AutoCloseTimeout);

            // Clears the unattended settings but keeps the others, such as Deep.
            arguments.ResetAutomatedArguments();
            Assert.Null(arguments.ExePath);
            Assert.Null(arguments.AutoCloseTimeout);
            Assert.Equal(1, arguments.Deep);
        }

        [Fact]
        public void RejectsInvalidCommandLines()
        {
            // 11 is above the allowed range of 0 to 10.
            Assert.Equal("Invalid command line parameter /FileOpt: must be between 0 and 10.",
                Assert.Throws<ApplicationProfilerArgumentOutOfRangeException>(() => Arguments.Parse(new[] { "/FileOpt", "11" })).Message);
            // An option that needs a value fails when it is the last argument.
            Assert.Equal("Can not get argument for command line parameter '/StartIn'",
                Assert.Throws<ApplicationProfilerArgumentOutOfRangeException>(() => Arguments.Parse(new[] { "/StartIn" })).Message);
            // This pairing is already checked by Parse, not only by Validate.
            Assert.Equal("Having AutoCloseRetry argument without AutoCloseTimeout is prohibited",
                Assert.Throws<ApplicationProfilerArgumentOutOfRangeException>(() => Arguments.Parse(new[] { "/AutoCloseRetry", "2" })).Message);

            // Parse accepts /Exe alone; only Validate requires a config path with it.
            Arguments withoutConfig = Arguments.Parse(new[] { "/Exe", ExistingFile });
            Assert.Equal("/FlexConfig command line parameter is mandatory when /Exe is specified.",
                Assert.Throws<ApplicationProfilerArgumentOutOfRangeException>(() => Arguments.Validate(withoutConfig)).Message);
        }

        [Fact]
        public void DescribesApplications()
        {
            // Runs of backslashes collapse to one while the leading two stay; the SFTTRAY.EXE name
            // sets IsAppV_4 and not IsAppV_5.
            AnalyzedApplication appV4 = AnalyzedApplication.Construct("\\\\server\\\\\\share\\\\SFTTRAY.EXE", "", "C:\\", true);
            Assert.Equal("\\\\server\\share\\SFTTRAY.EXE", appV4.PathToExecutable);
            Assert.True(appV4.IsAppV_4);
            Assert.False(appV4.IsAppV_5);

            // The working directory is the folder holding the executable.
            AnalyzedApplication local = AnalyzedApplication.ConstructFromRecentApp(new RecentApp { FullName = "/opt/app/bin/app" }, false);
            Assert.Equal("/opt/app/bin", local.WorkingDirectory);
            Assert.False(local.IsAppV);

            const string package = "09384acf-3f61-4a93-99e3-c0658afb656c";
            const string version = "08197be8-1452-4f77-8bc0-b42161fc0615";
            // A per-user package registration whose Staged Location names the version folder.
            string key = "Software\\Microsoft\\AppV\\Client\\Integration\\Packages\\{" + package + "}";
            using (RegistryKey packageKey = Registry.CurrentUser.CreateSubKey(key))
            {
                packageKey.SetValue("Staged Location", "C:\\ProgramData\\App-V\\" + package.ToUpper() + "\\" + version);
            }
            // The package manifest lies in the version folder, beside Root.
            string packageFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string versionFolder = Path.Combine(packageFolder, "{" + package + "}", version);
            Directory.CreateDirectory(versionFolder);
            File.WriteAllText(Path.Combine(versionFolder, "AppxManifest.xml"), "<Package><Properties><DisplayName>Demo App</DisplayName></Properties></Package>");
            try
            {
                // The expected version is upper case although the path and the registry hold it in
                // lower case; the name comes from the manifest's DisplayName.
                AnalyzedApplication appV5 = AnalyzedApplication.Construct(packageFolder + "\\{" + package + "}\\" + version + "\\Root\\VFS\\app.exe", "", "", true);
                Assert.True(appV5.IsAppV_5);
                Assert.Equal(package, appV5.AppV_5_GUID);
                Assert.Equal(version.ToUpper(), appV5.AppV_5_Version);
                Assert.Equal("Demo App", appV5.AppV_5_Name);

                // The GUID in braces is found with no version folder and even in a relative path.
                Assert.Equal(package, AnalyzedApplication.Construct("C:\\Software\\AppVPerfTest-3.4.2851.0\\{" + package + "}\\Root\\VFS\\javaw.exe", "", "", true).AppV_5_GUID);
                Assert.Equal(package, AnalyzedApplication.Construct("{" + package + "}\\Root\\VFS\\Desktop_Google Chrome.lnk", "", "", true).AppV_5_GUID);
            }
            finally
            {
                // Runs even when an assertion fails, so later runs start without the key and
                // folder.
                Registry.CurrentUser.DeleteSubKeyTree(key);
                Directory.Delete(packageFolder, true);
            }
        }

        [Fact]
        public void SaysHowProfilingFinished()
        {
            // Of 5 children 2 were terminated, so 5 - 2 = 3 are reported as closed gracefully.
            ProfilingStatistics killed = new ProfilingStatistics { MainProcessFinishedAs = ProfilingFinishedAs.ProcessKilledAfterTimeout, TotalChildren = 5, TerminatedChildren = 2 };
            Assert.Equal("# Main process was terminated forcefully (child processes: 3 closed gracefully, 2 terminated forcefully).", killed.FinishedAsStr);

            // With more terminated children than total, no graceful count is shown, only the 3
            // terminated.
            ProfilingStatistics closed = new ProfilingStatistics { MainProcessFinishedAs = ProfilingFinishedAs.ProcessClosedAutomatically, TotalChildren = 1, TerminatedChildren = 3 };
            Assert.Equal("# Main process was closed gracefully (child processes: 3 terminated forcefully).", closed.FinishedAsStr);

            // Without a finish state the text is empty, whatever the child count.
            Assert.Equal("", new ProfilingStatistics { TotalChildren = 2 }.FinishedAsStr);
        }

        [Fact]
        public void SavesAndLoadsAProject()
        {
            Storage storage = new Storage { UserProfile = "C:\\Users\\u" };
            // PathFull differs from Path here; after loading, the same root reports
            // IsSymantecPackage as true.
            storage.ProcessEvents.Add(new ProcessEvent { Path = "C:\\App\\app.exe", PathFull = "C:\\ProgramData\\fslrdr\\2\\App\\app.exe" });
            storage.FileEvents.Add(new FileEvent { Path = "C:\\Users\\u\\AppData\\App", IsFolder = true });
            storage.RegistryEvents.Add(new RegistryEvent { Key = "HKCU\\Software\\App", Value = "Size" });

            Document document = new Document();
            document.ProfilingStatistics.WasAutomated = true;
            document.ProfilingStatistics.MainProcessFinishedAs = ProfilingFinishedAs.ProcessKilledAfterTimeout;
            // Set before the root application, so no package check is made until the project is loaded.
            document.ProfilingResults = storage;
            document.RootApplication = AnalyzedApplication.Construct("C:\\App\\app.exe", "-x", "C:\\App", true);
            Assert.False(document.RootApplication.IsSymantecPackage);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                document.Save(path);
                Document loaded = Document.Load(path);
                // A freshly loaded project is not dirty and remembers the path it came from.
                Assert.False(loaded.Dirty);
                Assert.Equal(path, loaded.FileName);

                Assert.Equal("-x", loaded.RootApplication.CommandLineArguments);
                Assert.True(loaded.RootApplication.IsSymantecPackage);
                Assert.True(loaded.ProfilingStatistics.WasAutomated);
                Assert.Equal(ProfilingFinishedAs.ProcessKilledAfterTimeout, loaded.ProfilingStatistics.MainProcessFinishedAs);
                Assert.Equal("C:\\Users\\u", loaded.ProfilingResults.UserProfile);
                Assert.Equal(storage.ProcessEvents[0].PathFull, loaded.ProfilingResults.ProcessEvents[0].PathFull);
                Assert.True(loaded.ProfilingResults.FileEvents[0].IsFolder);
                Assert.Equal("Size", loaded.ProfilingResults.RegistryEvents[0].Value);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
