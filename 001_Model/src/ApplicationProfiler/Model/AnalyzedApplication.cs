/*
 * Describes the program being profiled: its executable path, arguments, working directory,
 * child-process option and process id, plus details derived from the path. The path setter
 * normalizes backslashes, and the App-V checks work from that stored path: a file named
 * sfttray.exe marks the 4.x form, and a GUID folder before a Root folder marks the 5 form. For the
 * 5 form, the version GUID comes from the App-V client integration key in the registry, with the
 * user hive tried first. The display name comes from the AppxManifest.xml next to the Root folder.
 * Construct sets the path before the working directory, because an empty working directory is
 * filled in from the path.
 */
using System;
using System.Xml.Serialization;
using ApplicationProfiler.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Xml;
namespace ApplicationProfiler.Model
{
    public class AnalyzedApplication
    {
        public AnalyzedApplication()
        {            
        }

        /// <summary>
        /// Nothing in this class computes this flag; Document.ProfilingResults sets it when a root
        /// process ran from an fslrdr layer folder.
        /// </summary>
        private bool _isSymantecPackage = false;

        private string _pathToExecutable = "";        

        private string _workingDirectory = "";

        private string _commandLineArguments = "";

        private bool _monitorChildProcesses = true;                

        /// <summary>
        /// Zero means no process id yet; the Pid setter allows only one change away from zero.
        /// </summary>
        private int _pid = 0;

        public string PathToExecutable
        {
            get
            {
                return _pathToExecutable;
            }

            // Collapses every run of backslashes to one and keeps a leading pair as the
            // network-path prefix; a null value fails at StartsWith. Example: \\srv\\share\app.exe
            // becomes \\srv\share\app.exe.
            set
            {
                _pathToExecutable = value;

                //fix double backslashes in the path name
                bool isNetworkPath = false;
                string pathSuffix = _pathToExecutable;
                if (pathSuffix.StartsWith("\\\\"))
                {
                    isNetworkPath = true;
                    pathSuffix = pathSuffix.Substring(2);
                }

                string str;
                // Replace works on pairs in one pass, so four backslashes become two and need a
                // second pass; the loop stops when a pass changes nothing.
                while (true)
                {
                    str = pathSuffix.Replace("\\\\", "\\");
                    if (str == pathSuffix)
                    {
                        break;
                    }
                    else
                    {
                        pathSuffix = str;
                    }
                }

                _pathToExecutable = str;

                // The two stripped backslashes are restored only here, so the UNC prefix is the
                // one place where a double backslash survives.
                if (isNetworkPath)
                {                    
                    _pathToExecutable = "\\\\" + _pathToExecutable;
                }
            }
        }

        public bool IsAppV 
        { 
            get
            {
                return IsAppV_4 || IsAppV_5;
            }
        }

        /// <summary>
        /// Only the file name counts, compared without case, so sfttray.exe in any folder
        /// qualifies.
        /// </summary>
        public bool IsAppV_4
        { 
            get
            {
                string s = Path.GetFileName(PathToExecutable);
                if (s.Equals("sfttray.exe", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Each read runs the full regex parse in AppV_5_GUID again.
        /// </summary>
        public bool IsAppV_5
        { 
            get
            {
                return !string.IsNullOrEmpty(AppV_5_GUID);
            }
        }

        public bool IsSymantecPackage
        {
            get
            {
                return this._isSymantecPackage;
            }

            set
            {
                this._isSymantecPackage = value;
            }
        }

        /// <summary>
        /// Parse package GUID out of path of the executable like the following
        /// 1) "S:\09384acf-3f61-4a93-99e3-c0658afb656c\08197be8-1452-4f77-8bc0-b42161fc0615\Root\VFS\ProgramFilesSystemX86\IBM\RationalSDLC\DOORS\9.4\bin\doors.exe"
        /// 2) "C:\Software\AppVPerfTest-3.4.2851.0\\{aaf1f17d-7226-4f3b-9005-b059e632c9a8}\Root\VFS\ProgramFilesSystemX86\Java\jre7\bin\javaw.exe"
        /// 3) "{1dc6ec45-996c-4b35-8630-7c603b6c0b26}\Root\VFS\Desktop_Google Chrome.lnk"
        /// </summary>
        public string AppV_5_GUID
        {
            get
            {
                try
                {
                    // Any failure below, including no match, becomes an empty string in the outer
                    // catch, so callers test for empty instead of catching.
                    string packageGuid = "";

                    // try parsing variant 1
                    {
                        // The two-segment form is tried first, so when both a package and a
                        // version folder come before Root, the first segment is taken as the
                        // package GUID.
                        // A folder may be braced, and the first one may begin the path.
                        Match m = Regex.Match(
                            _pathToExecutable, 
                            "^(?:.*\\\\)?\\{?([0-9A-Fa-f\\-]+)\\}?\\\\\\{?([0-9A-Fa-f\\-]+)\\}?\\\\Root\\\\.*", 
                            RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            packageGuid = m.Groups[1].Value;
                        }
                        else
                        {
                            // try parsing variant 2, 3
                            Match m2 = Regex.Match(_pathToExecutable, "^(?:.*\\\\)?\\{?([0-9A-Fa-f\\-]+)\\}?\\\\Root\\\\.*", RegexOptions.IgnoreCase);
                            if (!m2.Success)
                            {
                                throw new Exception("Cannot parse the package GUID");
                            }
                            packageGuid = m2.Groups[1].Value;
                        }
                    }
                    try
                    {
                        // The Guid round trip accepts only the plain 36-character hyphenated form.
                        // Hex runs of the wrong length fail the comparison and yield an empty
                        // string; braces are left out of the match above.
                        Guid g = new Guid(packageGuid);
                        if (!g.ToString().Equals(packageGuid, StringComparison.OrdinalIgnoreCase))
                            throw new Exception();
                    }
                    catch (Exception)
                    {
                        throw new Exception("Cannot parse the package GUID out of executable path");
                    }
                    return packageGuid;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Reads the registry on each access and gives an empty string when the key, the value or
        /// the GUID is not found.
        /// </summary>
        public string AppV_5_Version 
        { 
            get
            {
                string packageName = "";
                string versionGuid = "";

                ReadAppV_5_Properties(AppV_5_GUID, out packageName, out versionGuid);
                
                return versionGuid;
            }
        }

        /// <summary>
        /// Each access reparses the path, reads the registry and reads the manifest again; the
        /// result is empty when the manifest or a DisplayName element is missing.
        /// </summary>
        public string AppV_5_Name
        { 
            get
            {
                string packageName = "";
                string versionGuid = "";

                ReadAppV_5_Properties(AppV_5_GUID, out packageName, out versionGuid);

                return packageName;
            }
        }

        /// <summary>
        /// Builds the integration key from the braced package GUID and takes the folder after that
        /// GUID in the Staged Location value as the version GUID, uppercased in hyphenated form.
        /// Example: ...\App-V\&lt;pkg&gt;\&lt;ver&gt; gives &lt;ver&gt;, while an App-V 4.6 .sft
        /// location has no \&lt;pkg&gt;\ folder and gives an empty string.
        /// </summary>
        private string ReadVersionGuidFromRegistry(bool readFromMachineKey, string packageGuid)
        {
            string regKey = "Software\\Microsoft\\AppV\\Client\\Integration\\Packages\\{" + packageGuid + "}";

            string versionGuid = "";

            try
            {
                // OpenSubKey returns null for a missing key, so GetValue then throws into the
                // empty catch and the result stays empty.
                using (RegistryKey k = readFromMachineKey
                        ? Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey)
                        : Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey))
                {
                    string stagedLocation = (string)k.GetValue("Staged Location");
                    if (!string.IsNullOrEmpty(stagedLocation))
                    {
                        //Example of the staged location for App-V 4.6: "S:\091fbb84d58c35f33c4ae90c766529c2e6791.sft"
                        //Example of the staged location for App-V 5: "C:\ProgramData\App-V\002771FF-4B1F-4533-830D-477C1C630195\1a61e136-055c-4ed6-8e26-c94561fae621"

                        string guidSubstring = "\\" + packageGuid + "\\";
                        int idx = stagedLocation.IndexOf(guidSubstring, StringComparison.OrdinalIgnoreCase);
                        if (idx != -1)
                        {
                            idx += guidSubstring.Length;
                            // The Guid constructor rejects anything after the version folder, such
                            // as a further path segment, and that failure also ends in the catch.
                            versionGuid = new Guid(stagedLocation.Substring(idx)).ToString().ToUpper();
                        }
                    }
                }
            }
            catch
            {
                // we do not need this attribute, if it exists next time we will read it,
                // therefore we just ignore it
            }

            return versionGuid;
        }

        /// <summary>
        /// The user hive takes precedence; the machine key is read only when the user key gives
        /// nothing.
        /// </summary>
        private void ReadAppV_5_Properties(string packageGuid, out string packageName, out string versionGuid)
        {
            versionGuid = ReadVersionGuidFromRegistry(false, packageGuid);
            if (versionGuid.Length == 0)
                versionGuid = ReadVersionGuidFromRegistry(true, packageGuid);

            packageName = "";

            //Here we find path to version directory, where the package is mounted.
            //The file manifest is resided in this directory.
            //The found path also is used for processing of the paths of the file operations
            string pathToVersionFolder = "";
            {
                //parse executable path according the following pattern "{d9e943ef-b606-4378-9b8a-4aca608402bd}\Root\VFS\ProgramFiles\Java\jre6\bin\javaw.exe"
                //or in case of host services or state ful launching (when containerization launches several child applications during the whole life-cycle of the package)
                //"{db88f59c-88b9-4453-a40b-c2dd731e691a}\{d0e9ae68-d70f-4fd6-9d56-19f638bed10f}\Root\VFS\ProgramFiles\Java\jre6\bin\javaw.exe"
                string packageVersionSubstring = "\\Root";
                // Root is searched for only after the first occurrence of the package GUID, so a
                // Root folder earlier in the path is ignored; if either search fails, packageName
                // stays empty.
                int idx = PathToExecutable.IndexOf(packageGuid);
                if (idx != -1)
                    idx = PathToExecutable.IndexOf(packageVersionSubstring + "\\", idx);
                if (idx==-1)
                {
                    return;
                }
                idx += packageVersionSubstring.Length;
                pathToVersionFolder = PathToExecutable.Substring(0,idx);

                if (pathToVersionFolder.Length == 0)
                {
                    return;
                }
            }

            string pathToManifestFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathToVersionFolder), "AppxManifest.xml");

            if (!File.Exists(pathToManifestFile))
            {
                return;
            }

            using (XmlReader reader = XmlReader.Create(pathToManifestFile))
            {
                // Every DisplayName element is read, so the last one in document order sets the
                // name.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "DisplayName")
                        {
                            packageName = reader.ReadString();
                        }
                    }
                }
            }
        }

        public string WorkingDirectory
        {
            get
            {
                return _workingDirectory;
            }

            // Null or empty falls back to the folder of PathToExecutable as it stands now; a later
            // path change does not update it.
            set
            {
                _workingDirectory = value;

                if (string.IsNullOrEmpty(_workingDirectory))
                {
                    _workingDirectory = System.IO.Path.GetDirectoryName(PathToExecutable);
                }
            }
        }

        public string CommandLineArguments
        {
            get
            {
                return _commandLineArguments;
            }

            set
            {
                _commandLineArguments = value;
            }
        }

        public bool MonitorChildProcesses
        {
            get
            {
                return _monitorChildProcesses;
            }

            set
            {
                _monitorChildProcesses = value;
            }
        }

        public int Pid
        {
            get
            {
                return _pid;
            }

            // Allows one assignment away from the initial zero; once a nonzero id is stored, any
            // further set throws, even with the same value, while setting zero leaves it open.
            set
            {
                if (_pid!=0)
                    throw new Exception("incorrect assignment detected");
                _pid = value;
            }
        }
        
        /// <summary>
        /// PathToExecutable is assigned before WorkingDirectory because the working-directory
        /// setter falls back to the executable's folder.
        /// </summary>
        public static AnalyzedApplication Construct (
            string pathToExecutable,
            string commandLineArguments,
            string workingDirectory,
            bool   monitorChildProcesses
            )
        {
            AnalyzedApplication app = new AnalyzedApplication();

            app.PathToExecutable = pathToExecutable;
            app.CommandLineArguments = commandLineArguments;
            app.WorkingDirectory = workingDirectory;
            app.MonitorChildProcesses = monitorChildProcesses;
            
            return app;
        }

        /// <summary>
        /// RecentApp.StartIn becomes the working directory, so an empty StartIn gives the
        /// executable's folder.
        /// </summary>
        public static AnalyzedApplication ConstructFromRecentApp (RecentApp r, bool monitorChildProcesses)
        {
            return Construct(r.FullName, r.CommandLineArguments, r.StartIn, monitorChildProcesses);
        }
    }    
}
