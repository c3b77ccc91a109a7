/*
 * Turns the profiling results of a document into two lists of text lines: one for the flex config
 * file and one for a metadata section. FlexConfigFile asks a new Generator for an Ini model each
 * time it is read, using the stored options and the document's results. The two list properties
 * then pass that model to ConvertToString(Ini), which returns the config lines as Key and the
 * metadata lines as Value. For each section, the helper ConvertToString(prefix, o) writes a
 * header, the entries and a blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ApplicationProfiler.Rules;

namespace ApplicationProfiler.Model
{
    public class View
    {
        readonly Document _document;
        readonly Options _options;

        public View(Document document, Options options)
        {
            _document = document;
            _options = options;
        }

        /// <summary>
        /// Produce an intermediate model of the results for later rendering in GUI or to file
        /// </summary>
        /// <returns>The flex config file as in memory model.</returns>
        public Ini FlexConfigFile
        {
            get { return new Generator().Generate(_options, _document.ProfilingResults); }
        }

        public List<string> FlexConfigFile_Ini
        {
            // FlexConfigFile is read twice here, once for the null check and once for the
            // conversion, so Generate runs twice on each access; if it returns null, an empty list
            // comes back.
            get { return FlexConfigFile != null ? ConvertToString(FlexConfigFile).Key : new List<String>(); }
        }

        public List<string> FlexConfigFile_Meta
        {
            // Same steps as FlexConfigFile_Ini, but returns the metadata lines from Value.
            get { return FlexConfigFile != null ? ConvertToString(FlexConfigFile).Value : new List<String>(); }
        }

        /// <summary>
        /// o must be null or a List&lt;string&gt;, since any other type makes the cast throw
        /// InvalidCastException. Null or empty input gives an empty array, so empty sections leave
        /// no trace. For example, prefix "[IncludeFiles]" with entries "a" and "b" gives
        /// "[IncludeFiles]", "a", "b", "".
        /// </summary>
        internal static string[] ConvertToString(string prefix, object o)
        {
            List<string> lines = new List<string>();
            if (o == null) return lines.ToArray();
            List<string> values = (List<string>)o;
            if (values.Count == 0) return lines.ToArray();
            lines.Add(prefix);
            foreach (var v in values)
            {
                lines.Add(v);
            }
            lines.Add("");
            return lines.ToArray();
        }

        /// <summary>
        /// Reads the members of Process, Registry and FileSystem without null checks, so each
        /// string and list must be non-null or Length and Count throw.
        /// </summary>
        internal static KeyValuePair<List<string>, List<string>> ConvertToString(Ini ini)
        {
            List<string> vellatroIniLines = new List<string>();
            List<string> vellatroMetaLines = new List<string>();

            vellatroMetaLines.Add("[Metadata]");
            string value = ini.Process.AnalyzedProcess;
            // For an App-V 5 process, only the file name is kept, so "C:\x\app.exe" becomes
            // "app.exe".
            if (ini.Process.AnalyzedProcessIsAppV5)
            {
                value = Path.GetFileName(value);
            }
            vellatroMetaLines.Add("DirectFlexPath=" + value);
            string guid = ini.Process.AnalyzedProcessIsAppV5_GUID;
            string name = ini.Process.AnalyzedProcessIsAppV5_Name;
            // A non-empty GUID only adds the Auto marker; the GUID text itself is not written.
            if (guid.Length > 0)
            {
                vellatroMetaLines.Add("PackageGuid=Auto");
            }
            if (name.Length > 0)
            {
                vellatroMetaLines.Add("packageName=" + name);
            }
            if (ini.Process.AnalyzedProcessIsSymantecPackage)
            {
                /* Symantec workspace virtualization profile, let's add the new meta data for it. */
                vellatroMetaLines.Add("SwvPackageId=Auto");
            }
            vellatroMetaLines.Add("DirectFlexEnabled");
            vellatroMetaLines.Add("ProcessIfExists=");
            vellatroMetaLines.Add("ProcessCriteria=<pc ll='0' t='3' f='0' />");
            // Writes one ProfilerChild line for each child process, in list order.
            for (int i = 0; i < ini.Process.ChildProcesses.Count; i++)
            {
                vellatroMetaLines.Add(String.Format("ProfilerChild={0}", ini.Process.ChildProcesses[i]));
            }
            vellatroMetaLines.Add("");

            // The header prints only Major and Minor; build and revision are dropped.
            Version v = typeof(View).Assembly.GetName().Version;
            vellatroIniLines.Add(String.Format("# Flex config file generated with Renvivan Dynamic Environment Manager Application Profiler version {0}.{1}", v.Major, v.Minor));
            if (ini.Process.AdditionalText.Length > 0)
            {
                vellatroIniLines.Add(ini.Process.AdditionalText);
            }
            if (ini.Process.ProcessExitWarning.Length > 0)
            {
                vellatroIniLines.Add(ini.Process.ProcessExitWarning);
            }
            List<string> supportedRows = new List<string>();
            supportedRows.AddRange(ConvertToString("[IncludeRegistryTrees]", ini.Registry.RegistryTrees));
            supportedRows.AddRange(ConvertToString("[IncludeIndividualRegistryKeys]", ini.Registry.RegistryKeys));
            supportedRows.AddRange(ConvertToString("[IncludeIndividualRegistryValues]", ini.Registry.RegistryValues));
            supportedRows.AddRange(ConvertToString("[IncludeFolderTrees]", ini.FileSystem.FolderTrees));
            supportedRows.AddRange(ConvertToString("[IncludeIndividualFolders]", ini.FileSystem.Folders));
            supportedRows.AddRange(ConvertToString("[IncludeFiles]", ini.FileSystem.Files));
            // Exclude sections are written only when there is at least one file system include
            // entry; otherwise the filtered entries are left out.
            if (ini.FileSystem.FolderTrees.Count > 0 || ini.FileSystem.Folders.Count > 0 || ini.FileSystem.Files.Count > 0)
            {
                supportedRows.AddRange(ConvertToString("[ExcludeFolderTrees]", ini.FileSystem.FilteredFolders));
                supportedRows.AddRange(ConvertToString("[ExcludeFiles]", ini.FileSystem.FilteredFiles));
            }
            // This check runs before the unsupported sections are appended, so those entries never
            // count as settings found.
            if (supportedRows.Count == 0 && ini.Process.UnattendedRun)
            {
                vellatroIniLines.Add("# No effective user profile settings were found. Please profile this application manually.");
            }
            // The two explanation lines go between the section header and its entries, and the
            // blank line from the helper stays last, for example: header, two comments, entries,
            // "".
            string[] otherRows = ConvertToString("[UnsupportedFolders]", ini.FileSystem.OtherFolders);
            if (otherRows.Length > 0)
            {
                supportedRows.Add(otherRows[0]);
                supportedRows.Add("# The Renvivan DEM Application Profiler has detected access to the following folders outside of the user profile.");
                supportedRows.Add("# Renvivan DEM only supports folders in user profile folders.");
                for (int r = 1; r < otherRows.Length; r++)
                {
                    supportedRows.Add(otherRows[r]);
                }
            }
            string[] otherFileRows = ConvertToString("[UnsupportedFiles]", ini.FileSystem.OtherFiles);
            if (otherFileRows.Length > 0)
            {
                supportedRows.Add(otherFileRows[0]);
                supportedRows.Add("# The Renvivan DEM Application Profiler has detected access to the following files outside of the user profile.");
                supportedRows.Add("# Renvivan DEM only supports files in user profile folders.");
                for (int r = 1; r < otherFileRows.Length; r++)
                {
                    supportedRows.Add(otherFileRows[r]);
                }
            }
            // A blank line separates the header comments from the sections.
            vellatroIniLines.Add("");
            vellatroIniLines.AddRange(supportedRows);

            return new KeyValuePair<List<string>, List<string>>(vellatroIniLines, vellatroMetaLines);
        }
    }
}
