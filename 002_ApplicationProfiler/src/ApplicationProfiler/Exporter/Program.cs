/*
 * Command-line exporter that, depending on the parsed switches, writes a zip beside a Flex config
 * through the native engine, saves an executable's icon as an .ico file, or does both. Main runs
 * the zip step before the icon step. Any exception from either step is shown in a message box and
 * gives exit code -1; otherwise the exit code is 0. Icon export first tries the native exact 16x16
 * export and falls back to framework extraction when that fails.
 */
using ApplicationProfiler.Console;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ApplicationProfiler.Exporter
{
    class Program
    {                
        [DllImport("ApplicationProfiler.Interop.dll", CharSet = CharSet.Unicode, EntryPoint = "ExportIcon")]
        private static extern int ExportIcon(string exeFileName, string icoFileName);

        static int Main(string[] args)
        {
            try
            {
                var arguments = new Arguments(args);
                if (arguments.ShouldExportZip)
                {
                    var flexConfigPath = arguments.FlexConfigPath;
                    // A random name under the temp folder, passed to the engine with -f. It is
                    // deleted only on success; on failure its path goes into the error message as
                    // the log file.
                    var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    // Example: C:\cfg\app.xml gives C:\cfg\app.zip.
                    var zipPath = Path.Combine(Path.GetDirectoryName(flexConfigPath), Path.GetFileNameWithoutExtension(flexConfigPath) + ".zip");
                    var commandLine = string.Format("-i \"{0}\" -s \"{1}\" -b- -l DEBUG -f \"{2}\" -C -P", flexConfigPath, zipPath, tempPath);
                    var cb = new FlexCallback();
                    // The default callback structure is passed by reference, and any nonzero
                    // result from Process counts as failure.
                    if (FlexEngineInterop.Process(commandLine, ref cb) != 0)
                    {
                        throw new Exception("Cannot save Predefined Settings file, see log file for more information - " + tempPath);
                    }
                    File.Delete(tempPath);
                }
                if (arguments.ShouldExportIco)
                {
                    if (!ExportIconExact16x16(arguments.ExePath, arguments.IcoPath))
                    {
                        ExportIconSystem(arguments.ExePath, arguments.IcoPath);
                    }
                }
            }
            catch (Exception E)
            {
                MessageBox.Show(
                    @"Cannot perform Flex export, error: " + E.Message + "\r\n" +
                    E.StackTrace);
                return (-1);
            }
            return (0);
        }

        /// <summary>
        /// Returns true only when the native ExportIcon returns 0; a nonzero result or any
        /// exception, such as a DLL that fails to load, gives false.
        /// </summary>
        static bool ExportIconExact16x16(string exeName, string saveName)
        {
            try
            {
                if (ExportIcon(exeName, saveName) == 0)
                {
                    return (true);
                }
            }
            catch
            { }
            return (false);
        }

        static void ExportIconSystem(string exeName, string saveName)
        {
            // Extracts the file's associated icon; FileMode.Create overwrites any existing .ico at
            // saveName.
            using (var icon = Icon.ExtractAssociatedIcon(exeName))
            using (var fs = new FileStream(saveName, FileMode.Create))
            {
                icon.Save(fs);
            }
        }
    }
}
