using System.Collections.Generic;
using ApplicationProfiler.Model;

namespace ApplicationProfiler.Rules
{
    /// <summary>
    /// What the generator needs beside the results; Document.ConstructView fills in the root
    /// application and the statistics.
    /// </summary>
    public class Options
    {
        public AnalyzedApplication RootApplication;

        public ProfilingStatistics ProfilingStatistics;

        public string AdditionalText = "";

        /// <summary>
        /// Wildcard patterns such as "*.log" or "Cache", matched against the last path segment.
        /// </summary>
        public List<string> FileExclusions = new List<string>();
    }
}
