using System.Collections.Generic;

namespace ApplicationProfiler.Data
{
    public class ProcessEvent
    {
        public string Path;

        public string PathFull;
    }

    public class FileEvent
    {
        public string Path;

        public bool IsFolder;
    }

    /// <summary>
    /// Key such as "HKCU\Software\Vendor\App"; Value is a value name, or empty when the event is
    /// about the key itself.
    /// </summary>
    public class RegistryEvent
    {
        public string Key;

        public string Value = "";
    }

    /// <summary>
    /// The results of one profiling run, saved inside the project.
    /// </summary>
    public class Storage
    {
        public string UserProfile;

        public List<ProcessEvent> ProcessEvents = new List<ProcessEvent>();

        public List<FileEvent> FileEvents = new List<FileEvent>();

        public List<RegistryEvent> RegistryEvents = new List<RegistryEvent>();
    }
}
