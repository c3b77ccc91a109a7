using System;

namespace ApplicationProfiler.Exporter
{
    /// <summary>
    /// Parsed command-line options. Paths default to empty strings and flags to false when an
    /// option is absent.
    /// </summary>
    class Arguments
    {
        private bool _shouldExportZip;
        private bool _shouldExportIco;

        private string _zipPath = "";
        private string _icoPath = "";
        private string _exePath = "";

        public bool ShouldExportZip { get { return _shouldExportZip; } }
        public bool ShouldExportIco { get { return _shouldExportIco; } }

        public string ZipPath { get { return _zipPath; } }
        public string IcoPath { get { return _icoPath; } }
        public string ExePath { get { return _exePath; } }

        /// <summary>
        /// Options match with either a '/' or '-' prefix, ignoring case. Each option takes the next
        /// token as its value, so an option given last throws IndexOutOfRangeException. A repeated
        /// option keeps the last value. Any other token throws.
        /// </summary>
        public Arguments(string[] args)
        {
            int idx = 0;
            while (idx < args.Length)
            {
                string arg = args[idx];

                if (arg.Equals("/ExportZip", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("-ExportZip", StringComparison.OrdinalIgnoreCase))
                {
                    _zipPath = args[idx + 1];
                    idx += 2;
                    _shouldExportZip = true;
                }
                else
                if (arg.Equals("/ExportIcon", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("-ExportIcon", StringComparison.OrdinalIgnoreCase))
                {
                    _icoPath = args[idx + 1];
                    idx += 2;
                    _shouldExportIco = true;
                }
                else
                if (arg.Equals("/ExportExe", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("-ExportExe", StringComparison.OrdinalIgnoreCase))
                {
                    // Sets no flag of its own. The path is used only by icon export.
                    _exePath = args[idx + 1];
                    idx += 2;
                }
                else
                {
                    throw new Exception("Unknown argument " + arg);
                }
            }
        }
    }
}
