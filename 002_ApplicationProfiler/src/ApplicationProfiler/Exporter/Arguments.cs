/*
 * Parses the exporter's command-line switches into read-only properties. Each switch may start
 * with a slash or a dash and is compared without regard to case. Each switch takes the next
 * argument as its path. Any other token throws, so parsing stops at the first unknown one.
 */
using System;

namespace ApplicationProfiler.Exporter
{
    class Arguments
    {
        /// <summary>
        /// These empty defaults stay when the matching switch is absent; if a switch is repeated,
        /// the last value wins.
        /// </summary>
        string _flexConfigPath = "";
        string _icoPath = "";
        string _exePath = "";
        bool _shouldExportZip;
        bool _shouldExportIco;

        public bool ShouldExportZip => _shouldExportZip;
        public bool ShouldExportIco => _shouldExportIco;
        public string FlexConfigPath => _flexConfigPath;
        public string IcoPath => _icoPath;
        public string ExePath => _exePath;

        public Arguments(string[] args)
        {
            var i = 0;
            while (i < args.Length)
            {
                var p = args[i];
                if ((p.Equals("/ExportZip", StringComparison.OrdinalIgnoreCase)) ||
                    (p.Equals("-ExportZip", StringComparison.OrdinalIgnoreCase)))
                {
                    // A switch given as the last argument has no value after it, so args[i + 1]
                    // throws IndexOutOfRangeException.
                    _flexConfigPath = args[i + 1];
                    i = i + 2;
                    _shouldExportZip = true;
                    continue;
                }
                if ((p.Equals("/ExportIcon", StringComparison.OrdinalIgnoreCase)) ||
                    (p.Equals("-ExportIcon", StringComparison.OrdinalIgnoreCase)))
                {
                    _icoPath = args[i + 1];
                    i = i + 2;
                    _shouldExportIco = true;
                    continue;
                }
                if ((p.Equals("/ExportExe", StringComparison.OrdinalIgnoreCase)) ||
                    (p.Equals("-ExportExe", StringComparison.OrdinalIgnoreCase)))
                {
                    // This switch sets only the path and no flag; icon export is turned on by
                    // /ExportIcon and reads this path as its source.
                    _exePath = args[i + 1];
                    i = i + 2;
                    continue;
                }
                throw (new Exception("Unknown argument " + p));
            }
        }
    }
}
