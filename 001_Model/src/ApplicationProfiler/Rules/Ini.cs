/*
 * Holds the generated config as plain data: Generator fills it and View renders it. Strings start
 * empty rather than null, and the lists keep the order in which Generator first adds them.
 */
using System.Collections.Generic;

namespace ApplicationProfiler.Rules
{
    /// <summary>
    /// The Flex config file as an in-memory model, rendered by View.
    /// </summary>
    public class Ini
    {
        public IniProcess Process = new IniProcess();

        public IniRegistry Registry = new IniRegistry();

        public IniFileSystem FileSystem = new IniFileSystem();
    }

    public class IniProcess
    {
        public string AnalyzedProcess = "";

        public bool AnalyzedProcessIsAppV5;

        public string AnalyzedProcessIsAppV5_GUID = "";

        public string AnalyzedProcessIsAppV5_Name = "";

        public bool AnalyzedProcessIsSymantecPackage;

        public string AdditionalText = "";

        /// <summary>
        /// Receives ProfilingStatistics.FinishedAsStr, which is empty when the run ended without a
        /// recorded finish.
        /// </summary>
        public string ProcessExitWarning = "";

        public bool UnattendedRun;

        /// <summary>
        /// Excludes the root executable and repeats that differ only in case or separator.
        /// </summary>
        public List<string> ChildProcesses = new List<string>();
    }

    public class IniRegistry
    {
        public List<string> RegistryTrees = new List<string>();

        public List<string> RegistryKeys = new List<string>();

        public List<string> RegistryValues = new List<string>();
    }

    public class IniFileSystem
    {
        public List<string> FolderTrees = new List<string>();

        public List<string> Folders = new List<string>();

        public List<string> Files = new List<string>();

        /// <summary>
        /// Generator also drops every profile entry that lies below one of these folders.
        /// </summary>
        public List<string> FilteredFolders = new List<string>();

        public List<string> FilteredFiles = new List<string>();

        /// <summary>
        /// Paths outside the user profile; the tests expect them in the unsupported sections.
        /// </summary>
        public List<string> OtherFolders = new List<string>();

        public List<string> OtherFiles = new List<string>();
    }
}
