/*
 * Holds a profiling document made of the root AnalyzedApplication, run statistics and captured
 * Storage, which XmlSerializer writes to and reads from XML. A dirty flag tracks unsaved changes.
 * Assigning the root or the results sets it, while Save and Load clear it and record the file
 * name. Assigning results also marks the root as a Symantec package when one of its own process
 * events ran from an fslrdr layer folder. FinishedAsStr turns the statistics into a one-line
 * status text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using ApplicationProfiler.Data;
using ApplicationProfiler.Rules;
using System.Text;
using System.Text.RegularExpressions;

namespace ApplicationProfiler.Model
{
    public class RecentApp
    {
        public string FullName;

        public string CommandLineArguments;

        public string StartIn;
    }

    /// <summary>
    /// A manual close, and any value not listed, maps to an empty string, which makes FinishedAsStr
    /// return empty.
    /// </summary>
    class ProfilingFinishedAs_Mapper
    {
        public static string Map(ProfilingFinishedAs profilingFinishedAs)
        {
            switch (profilingFinishedAs)
            {
                case ProfilingFinishedAs.ProcessClosedManually :
                    return  "";

                case ProfilingFinishedAs.ProcessClosedAutomatically :
                    return "# Main process was closed gracefully"; 

                case ProfilingFinishedAs.ProcessKilledAfterTimeout :
                    return "# Main process was terminated forcefully"; 

                default:
                    return "";
              
            }
        }
    }

    public class ProfilingStatistics
    {
        public bool WasAutomated = false;

        public int TotalChildren = 0;

        public int TerminatedChildren = 0;

        public ProfilingFinishedAs FinishedAs = ProfilingFinishedAs.ProcessClosedManually;

        public ProfilingFinishedAs MainProcessFinishedAs = ProfilingFinishedAs.ProcessClosedManually;

        /// <summary>
        /// Example: a main process killed after timeout with 3 children, 1 of them terminated,
        /// gives '# Main process was terminated forcefully (child processes: 2 closed gracefully, 1
        /// terminated forcefully).' A manual close gives an empty string with no period.
        /// </summary>
        public string FinishedAsStr
        {
            get
            {

                string sStatus = ProfilingFinishedAs_Mapper.Map(MainProcessFinishedAs);
                if (!string.IsNullOrEmpty(sStatus))
                {
                    if (this.TotalChildren > 0)
                    {
                        sStatus += " (child processes: ";

                        int nRemaining = 0;
                        // When there are more terminated than total children, nRemaining stays at
                        // zero instead of going negative.
                        if (this.TerminatedChildren < this.TotalChildren)
                        {
                            nRemaining = this.TotalChildren - this.TerminatedChildren;
                        }

                        if (nRemaining > 0)
                        {
                            sStatus += nRemaining.ToString() + " closed gracefully";
                        }
                        if (this.TerminatedChildren > 0)
                        {
                            if (nRemaining > 0)
                            {
                                sStatus += ", ";
                            }

                            sStatus += this.TerminatedChildren.ToString() + " terminated forcefully"; 
                        }

                        sStatus += ")";
                    }                    

                    sStatus += ".";
                }
                return sStatus;
            }
        }
    }

    public class Document
    {
        private AnalyzedApplication _rootApplication = null;

        private ProfilingStatistics _profilingStatistics = new ProfilingStatistics();
        
        [NonSerialized]        
        private bool _dirty = false;

        string _fileName = "";        

        Storage _storage;

        public Document()
        {
        }

        /// <summary>
        /// Overwrites the file as UTF-8 with a byte order mark; the dirty flag and file name change
        /// only after serialization succeeds.
        /// </summary>
        public void Save(string newFileName)
        {
            XmlSerializer s = new XmlSerializer(typeof(Document));
            using (StreamWriter stream = new StreamWriter(newFileName, false, new UTF8Encoding(true)))
            {
                s.Serialize(stream, this);
                
            }

            _dirty = false;
            _fileName = newFileName;           
        }

        public static Document Load(string existingFileName)
        {
            XmlSerializer s = new XmlSerializer(typeof(Document));
            // The file is opened with read sharing, so others may read it meanwhile.
            using (FileStream fileStream = new FileStream(existingFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlReader reader = XmlReader.Create(fileStream))
                {
                    Document document = (Document)s.Deserialize(reader);
                    document._dirty = false;
                    document._fileName = existingFileName;
                    return document;
                }
            }
        }

        /// <summary>
        /// Writes the root application and statistics into the caller's options object before
        /// building the view.
        /// </summary>
        public View ConstructView(Options options)
        {
            options.RootApplication = RootApplication;
            options.ProfilingStatistics = ProfilingStatistics;
            return new View(this, options);
        }

        [XmlElement("RootApplication")]
        public AnalyzedApplication RootApplication
        {
            get
            {
                return _rootApplication;
            }

            // Any assignment marks the document dirty; Load clears the mark made during deserialization.
            set
            {
                _rootApplication = value;
                _dirty = true;
            }
        }

        public ProfilingStatistics ProfilingStatistics
        { 
            get{ return _profilingStatistics;} 
            set{ _profilingStatistics = value;}
        }

        public Storage ProfilingResults
        {
            get
            {
                return _storage;
            }

            // A null value throws in the loop when a root application is set. Detection runs only
            // if RootApplication is already assigned; it stops at the first matching event and
            // never resets an earlier true.
            set
            {
                _storage = value;
                _dirty = true;

                if (_rootApplication != null)
                {
                    foreach (ProcessEvent processEvent in _storage.ProcessEvents)
                    {
                        if (processEvent.Path.Equals(_rootApplication.PathToExecutable, StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: a PathFull containing \fslrdr\1\ matches, but an fslrdr
                            // folder without a numeric subfolder does not.
                            Match m = Regex.Match(
                                        processEvent.PathFull, 
                                        ".*\\\\fslrdr\\\\[0-9]+\\\\.*", 
                                        RegexOptions.IgnoreCase);

                            if (m.Success)
                            {
                                _rootApplication.IsSymantecPackage = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callers can set or clear the unsaved-changes mark directly.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }

            set
            {
                _dirty = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }
    }
}
