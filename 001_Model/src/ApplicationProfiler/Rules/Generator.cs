/*
 * Turns a Storage into an Ini model. It copies the root application and the run statistics, lists
 * every process path that differs from the root, and then sorts the registry and file events.
 * Files outside the user profile, and profile files whose last segment matches an exclusion, go
 * straight to the Other and Filtered lists. The remaining events become Entry lists that Include
 * reduces to trees, containers and leaves. All comparisons go through Normalize, and AddOnce keeps
 * the spelling seen first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ApplicationProfiler.Data;
using ApplicationProfiler.Model;

namespace ApplicationProfiler.Rules
{
    /// <summary>
    /// Turns the profiling results into the Flex config model. Comparisons ignore case, file paths
    /// may use '\' or '/', and each list keeps the order of first appearance without repeats.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// A key or folder has no parent here; a value or file names the key or folder it lies in.
        /// </summary>
        class Entry
        {
            public string Path;
            public string Key;
            public string ParentKey;

            public Entry(string path, string parent)
            {
                Path = path;
                Key = Normalize(path);
                // Key and ParentKey are compared by plain string equality and IsUnder, so both are
                // normalized here once.
                ParentKey = parent == null ? null : Normalize(parent);
            }
        }

        /// <summary>
        /// Returns null for a null storage; options.RootApplication and options.ProfilingStatistics
        /// must be set, since both are dereferenced.
        /// </summary>
        public Ini Generate(Options options, Storage storage)
        {
            if (storage == null)
                return null;

            Ini ini = new Ini();
            AnalyzedApplication root = options.RootApplication;
            ini.Process.AnalyzedProcess = root.PathToExecutable;
            ini.Process.AnalyzedProcessIsAppV5 = root.IsAppV_5;
            ini.Process.AnalyzedProcessIsAppV5_GUID = root.AppV_5_GUID;
            ini.Process.AnalyzedProcessIsAppV5_Name = root.AppV_5_Name;
            ini.Process.AnalyzedProcessIsSymantecPackage = root.IsSymantecPackage;
            ini.Process.AdditionalText = options.AdditionalText;
            ini.Process.ProcessExitWarning = options.ProfilingStatistics.FinishedAsStr;
            ini.Process.UnattendedRun = options.ProfilingStatistics.WasAutomated;
            foreach (ProcessEvent processEvent in storage.ProcessEvents)
            {
                // "c:\app\HELPER.exe" and "C:\App\helper.exe" normalize alike, so AddOnce keeps
                // only the first of them.
                if (Normalize(processEvent.Path) != Normalize(root.PathToExecutable))
                    AddOnce(ini.Process.ChildProcesses, processEvent.Path);
            }

            List<Entry> registry = new List<Entry>();
            foreach (RegistryEvent registryEvent in storage.RegistryEvents)
            {
                // A value becomes a leaf named key plus value: "HKCU\Software\Third" with "Name"
                // gives "HKCU\Software\Third\Name", whose parent is the key.
                registry.Add(string.IsNullOrEmpty(registryEvent.Value)
                    ? new Entry(registryEvent.Key, null)
                    : new Entry(registryEvent.Key + "\\" + registryEvent.Value, registryEvent.Key));
            }
            Include(registry, ini.Registry.RegistryTrees, ini.Registry.RegistryKeys, ini.Registry.RegistryValues);

            IniFileSystem fileSystem = ini.FileSystem;
            // UserProfile must be set; a null value would fail in Normalize.
            string profile = Normalize(storage.UserProfile);
            List<Entry> files = new List<Entry>();
            foreach (FileEvent fileEvent in storage.FileEvents)
            {
                string key = Normalize(fileEvent.Path);
                int separator = key.LastIndexOf('/');
                // IsUnder requires the profile plus '/', so every key that reaches the next two
                // branches holds a '/' and separator is never -1 there. The exclusion test sees
                // only the last segment: "trace.LOG" matches "*.log".
                if (!IsUnder(key, profile))
                    AddOnce(fileEvent.IsFolder ? fileSystem.OtherFolders : fileSystem.OtherFiles, fileEvent.Path);
                else if (IsExcluded(key.Substring(separator + 1), options.FileExclusions))
                    AddOnce(fileEvent.IsFolder ? fileSystem.FilteredFolders : fileSystem.FilteredFiles, fileEvent.Path);
                else
                    files.Add(new Entry(fileEvent.Path, fileEvent.IsFolder ? null : key.Substring(0, separator)));
            }
            // Drops anything below an excluded folder, such as Cache\Data\x.bin below a filtered
            // Cache, so that it can neither make a tree nor be listed.
            files.RemoveAll(entry => fileSystem.FilteredFolders.Exists(folder => IsUnder(entry.Key, Normalize(folder))));
            Include(files, fileSystem.FolderTrees, fileSystem.Folders, fileSystem.Files);

            return ini;
        }

        /// <summary>
        /// A key or folder under which anything lies, except values or files directly in it, is a
        /// tree; nothing inside a tree is listed again, nor a value or file whose parent is listed.
        /// </summary>
        static void Include(List<Entry> entries, List<string> trees, List<string> containers, List<string> leaves)
        {
            // A value or file directly in a container has ParentKey equal to its Key, which
            // IsUnder rejects; so "Other" holding only "Other\Direct" is no tree, while "Vendor"
            // with "Vendor\Sub" below it is.
            List<Entry> candidates = entries.FindAll(container => container.ParentKey == null &&
                entries.Exists(entry => IsUnder(entry.ParentKey ?? entry.Key, container.Key)));

            foreach (Entry entry in entries)
            {
                // Everything below a tree is skipped, nested trees included.
                if (candidates.Exists(tree => IsUnder(entry.Key, tree.Key)))
                    continue;
                // A value or file is listed only when its own container is not an entry, because a
                // listed container covers it.
                if (entry.ParentKey == null)
                    AddOnce(candidates.Contains(entry) ? trees : containers, entry.Path);
                else if (!entries.Exists(container => container.ParentKey == null && container.Key == entry.ParentKey))
                    AddOnce(leaves, entry.Path);
            }
        }

        static bool IsExcluded(string name, List<string> patterns)
        {
            // Regex.Escape turns '*' and '?' into "\*" and "\?", which become ".*" and "."; the
            // anchors make "cache" match only a whole segment, in any case.
            return patterns.Exists(pattern => Regex.IsMatch(name,
                "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        static bool IsUnder(string key, string parentKey)
        {
            // The added '/' keeps "app" from matching "application", and a key is never under
            // itself.
            return key.StartsWith(parentKey + "/", StringComparison.Ordinal);
        }

        /// <summary>
        /// Lower case, with '/' as separator and none at the end.
        /// </summary>
        static string Normalize(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/').ToLowerInvariant();
        }

        static void AddOnce(List<string> list, string path)
        {
            // Each call scans the whole list, normalizing every item again.
            if (!list.Exists(item => Normalize(item) == Normalize(path)))
                list.Add(path);
        }
    }
}
