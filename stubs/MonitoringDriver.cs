// Stand-in for the Windows monitoring driver, a device that cannot be had here. Instead of
// watching accesses as they happen, it takes a snapshot of the current user's application-data
// folders and of HKCU\Software when a session starts, and records what is new or changed when
// the session stops.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace ApplicationProfiler.Data
{
    internal class MonitoringDriver
    {
        readonly Dictionary<string, string> _files = SnapshotFiles();
        readonly Dictionary<string, string> _registry = SnapshotRegistry();

        internal void Stop(Storage storage)
        {
            foreach (KeyValuePair<string, string> entry in Changes(_files, SnapshotFiles()))
            {
                storage.FileEvents.Add(new FileEvent { Path = entry.Key, IsFolder = entry.Value == null });
            }
            foreach (KeyValuePair<string, string> entry in Changes(_registry, SnapshotRegistry()))
            {
                int tab = entry.Key.IndexOf('\t');
                storage.RegistryEvents.Add(tab < 0
                    ? new RegistryEvent { Key = entry.Key }
                    : new RegistryEvent { Key = entry.Key.Substring(0, tab), Value = entry.Key.Substring(tab + 1) });
            }
        }

        static IEnumerable<KeyValuePair<string, string>> Changes(Dictionary<string, string> before, Dictionary<string, string> after)
        {
            foreach (KeyValuePair<string, string> entry in after)
            {
                string old;
                if (!before.TryGetValue(entry.Key, out old) || old != entry.Value)
                    yield return entry;
            }
        }

        /// <summary>
        /// Folders map to null, so only new ones count; files map to their write time and length.
        /// </summary>
        static Dictionary<string, string> SnapshotFiles()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData })
            {
                DirectoryInfo root = new DirectoryInfo(Environment.GetFolderPath(folder));
                if (!root.Exists)
                    continue;
                foreach (FileSystemInfo info in root.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    FileInfo file = info as FileInfo;
                    entries[info.FullName] = file == null ? null : file.LastWriteTimeUtc.Ticks + "/" + file.Length;
                }
            }
            return entries;
        }

        /// <summary>
        /// Keys map "HKCU\Software\..." to null, values map "key&lt;tab&gt;name" to their data.
        /// </summary>
        static Dictionary<string, string> SnapshotRegistry()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software"))
            {
                SnapshotKey(software, "HKCU\\Software", entries);
            }
            return entries;
        }

        static void SnapshotKey(RegistryKey key, string name, Dictionary<string, string> entries)
        {
            if (key == null)
                return;
            entries[name] = null;
            foreach (string valueName in key.GetValueNames())
            {
                object value = key.GetValue(valueName);
                entries[name + "\t" + valueName] = value is byte[] ? Convert.ToBase64String((byte[])value)
                    : value is string[] ? string.Join("\0", (string[])value) : Convert.ToString(value);
            }
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    SnapshotKey(subKey, name + "\\" + subKeyName, entries);
                }
            }
        }
    }
}
