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
        [DllImport("ApplicationProfiler.Interop.dll", CharSet = CharSet.Unicode, 
            EntryPoint = "ExportIcon")]
        private static extern int ExportIcon(string exeFileName, string icoFileName);

        /// <summary>
        /// Any failure shows a message box and returns -1. Success returns 0. A zip failure skips
        /// icon export.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                Arguments params_ = new Arguments(args);

                if (params_.ShouldExportZip)
                {
                    string destPath = params_.ZipPath;
                    string tmpProject = Path.Combine(Path.GetTempPath(), 
                        Path.GetRandomFileName());
                    // The archive takes the destination's name with a .zip extension:
                    // "C:\out\a.pfs" becomes "C:\out\a.zip".
                    string packPath = Path.Combine(Path.GetDirectoryName(destPath), 
                        Path.GetFileNameWithoutExtension(destPath) + ".zip");

                    string cmdLine = string.Format("-i \"{0}\" -s \"{1}\" -b- -l DEBUG -f \"{2}\" -C -P", 
                        destPath, packPath, tmpProject);
                    FlexCallback callback = new FlexCallback();
                    int result = FlexEngineInterop.Process(cmdLine, ref callback);
                    if (result != 0)
                        throw new Exception("Cannot save Predefined Settings file, see log file for more information - " + tmpProject);

                    // Reached only when Process returns 0. On failure the temp file is kept, and
                    // the error message names it for inspection.
                    File.Delete(tmpProject);
                }

                if (params_.ShouldExportIco)
                {
                    // Falls back to the associated system icon when the exact export fails or
                    // throws.
                    if (!ExportIconExact16x16(params_.ExePath, params_.IcoPath))
                        ExportIconSystem(params_.ExePath, params_.IcoPath);
                }
            }
            catch (Exception ex)
            {
                string str = "";
                str += "Cannot perform Flex export, error: ";
                str += ex.Message;
                str += "\r\n";
                str += ex.StackTrace;
                MessageBox.Show(str);
                return -1;
            }
            return 0;
        }

        private static bool ExportIconExact16x16(string exeName, string saveName)
        {
            try
            {
                // Any exception, such as a missing native DLL, counts as failure.
                if (ExportIcon(exeName, saveName) == 0)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static void ExportIconSystem(string exeName, string saveName)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(exeName))
            {
                // FileMode.Create overwrites an existing file.
                using (FileStream fs = new FileStream(saveName, FileMode.Create))
                {
                    icon.Save(fs);
                }
            }
        }
    }
}
