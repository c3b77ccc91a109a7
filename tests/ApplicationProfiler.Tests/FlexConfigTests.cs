/*
 * Feeds synthetic Storage through Document.ConstructView and compares every rendered line of the
 * config and metadata output. Each event in the big test is chosen to land in one section or to be
 * dropped by one rule of Generator.
 */
using System.Collections.Generic;
using ApplicationProfiler.Data;
using ApplicationProfiler.Model;
using ApplicationProfiler.Rules;
using Xunit;

namespace ApplicationProfiler.Tests
{
    public class FlexConfigTests
    {
        /// <summary>
        /// An automated run of "C:\App\app.exe"; the empty arguments and working directory are
        /// passed as they are.
        /// </summary>
        static Document NewDocument(Storage storage)
        {
            Document document = new Document();
            document.ProfilingStatistics.WasAutomated = true;
            document.RootApplication = AnalyzedApplication.Construct("C:\\App\\app.exe", "", "", true);
            document.ProfilingResults = storage;
            return document;
        }

        static void AddFile(Storage storage, string path, bool isFolder = false)
        {
            storage.FileEvents.Add(new FileEvent { Path = path, IsFolder = isFolder });
        }

        static void AddRegistry(Storage storage, string key, string value = "")
        {
            storage.RegistryEvents.Add(new RegistryEvent { Key = key, Value = value });
        }

        [Fact]
        public void GeneratesEverySection()
        {
            Storage storage = new Storage { UserProfile = "C:\\Users\\u" };
            storage.ProcessEvents.Add(new ProcessEvent { Path = "C:\\App\\app.exe", PathFull = "C:\\App\\app.exe" });
            // Only this spelling appears as ProfilerChild; the next line differs from it only in
            // case, and app.exe is left out as the root.
            storage.ProcessEvents.Add(new ProcessEvent { Path = "C:\\App\\helper.exe" });
            storage.ProcessEvents.Add(new ProcessEvent { Path = "c:\\app\\HELPER.exe" });
            // Vendor becomes a tree because Sub lies below it, so Sub and Sub\Inside are not
            // listed again.
            AddRegistry(storage, "HKCU\\Software\\Vendor\\Sub", "Inside");
            AddRegistry(storage, "HKCU\\Software\\Vendor");
            AddRegistry(storage, "HKCU\\Software\\Vendor\\Sub");
            // Other is listed as a single key; its Direct value is dropped because its key is
            // listed.
            AddRegistry(storage, "HKCU\\Software\\Other");
            AddRegistry(storage, "HKCU\\Software\\Other", "Direct");
            // No key event exists for Third, so the value is listed, once, since the second event
            // differs only in case.
            AddRegistry(storage, "HKCU\\Software\\Third", "Name");
            AddRegistry(storage, "hkcu\\software\\third", "NAME");
            // Roaming\App is a tree because a.xml lies one folder deeper, given here with '/'
            // separators.
            AddFile(storage, "C:\\Users\\u\\AppData\\Roaming\\App", true);
            AddFile(storage, "C:/Users/u/AppData/Roaming/App/Sub/a.xml");
            // Matched by "*.log" before trees are worked out, so it is excluded although it lies
            // inside the Roaming\App tree.
            AddFile(storage, "C:\\Users\\u\\AppData\\Roaming\\App\\trace.LOG");
            AddFile(storage, "C:\\Users\\u\\AppData\\Local\\App\\settings.ini");
            // Kept with its trailing backslash; it is only an individual folder because
            // settings.ini lies directly in it and the Cache entries below it are filtered.
            AddFile(storage, "C:\\Users\\u\\AppData\\Local\\App\\", true);
            // Matches the pattern "cache", so x.bin below it is dropped as well.
            AddFile(storage, "C:\\Users\\u\\AppData\\Local\\App\\Cache", true);
            AddFile(storage, "C:\\Users\\u\\AppData\\Local\\App\\Cache\\Data\\x.bin");
            // Inside the profile but in no listed folder, so it is listed as a single file.
            AddFile(storage, "C:\\Users\\u\\Documents\\app.cfg");
            AddFile(storage, "C:\\ProgramData\\App", true);
            AddFile(storage, "C:\\ProgramData\\App\\x.dat");

            Options options = new Options { AdditionalText = "# note" };
            // Exclusions ignore case and match only the last path segment.
            options.FileExclusions.AddRange(new[] { "*.log", "cache" });
            View view = NewDocument(storage).ConstructView(options);

            Assert.Equal(new List<string>
            {
                "# Flex config file generated with Renvivan Dynamic Environment Manager Application Profiler version 1.0",
                "# note",
                "",
                "[IncludeRegistryTrees]", "HKCU\\Software\\Vendor", "",
                "[IncludeIndividualRegistryKeys]", "HKCU\\Software\\Other", "",
                "[IncludeIndividualRegistryValues]", "HKCU\\Software\\Third\\Name", "",
                "[IncludeFolderTrees]", "C:\\Users\\u\\AppData\\Roaming\\App", "",
                "[IncludeIndividualFolders]", "C:\\Users\\u\\AppData\\Local\\App\\", "",
                "[IncludeFiles]", "C:\\Users\\u\\Documents\\app.cfg", "",
                "[ExcludeFolderTrees]", "C:\\Users\\u\\AppData\\Local\\App\\Cache", "",
                "[ExcludeFiles]", "C:\\Users\\u\\AppData\\Roaming\\App\\trace.LOG", "",
                "[UnsupportedFolders]",
                "# The Renvivan DEM Application Profiler has detected access to the following folders outside of the user profile.",
                "# Renvivan DEM only supports folders in user profile folders.",
                "C:\\ProgramData\\App", "",
                "[UnsupportedFiles]",
                "# The Renvivan DEM Application Profiler has detected access to the following files outside of the user profile.",
                "# Renvivan DEM only supports files in user profile folders.",
                "C:\\ProgramData\\App\\x.dat", "",
            }, view.FlexConfigFile_Ini);
            // ProfilerChild lists the helper once, with the spelling seen first.
            Assert.Equal(new List<string>
            {
                "[Metadata]", "DirectFlexPath=C:\\App\\app.exe", "DirectFlexEnabled", "ProcessIfExists=",
                "ProcessCriteria=<pc ll='0' t='3' f='0' />", "ProfilerChild=C:\\App\\helper.exe", "",
            }, view.FlexConfigFile_Meta);
        }

        [Fact]
        public void AsksForManualProfilingWhenAnUnattendedRunFoundNothing()
        {
            // An automated run with empty results renders a request to profile manually.
            View view = NewDocument(new Storage { UserProfile = "C:\\Users\\u" }).ConstructView(new Options());

            Assert.Equal(new List<string>
            {
                "# Flex config file generated with Renvivan Dynamic Environment Manager Application Profiler version 1.0",
                "# No effective user profile settings were found. Please profile this application manually.",
                "",
            }, view.FlexConfigFile_Ini);
            // A new Document has no results, and nothing is rendered.
            Assert.Empty(new Document().ConstructView(new Options()).FlexConfigFile_Ini);
        }
    }
}
