/*
 * Parses the command-line arguments, builds a Document, optionally saves it, and emits the Flex
 * config produced from a view of that Document. An executable run replaces any loaded project, so
 * the saved project and config reflect only the fresh profiling results. The config lines go to a
 * file or to standard output, and the meta lines always go to standard output.
 */
using System;
using System.IO;
using System.Threading;
using ApplicationProfiler.Model;
using ApplicationProfiler.Rules;

namespace ApplicationProfiler.Examples
{
    /// <summary>
    /// Profiles the program given with /Exe, or loads a project with /LoadProject, and writes its
    /// Flex config file.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Arguments arguments;
            // Only the argument-range exception is caught here; its message goes to standard error
            // and Main returns exit code 1.
            try
            {
                arguments = Arguments.Parse(args);
                Arguments.Validate(arguments);
            }
            catch (ApplicationProfilerArgumentOutOfRangeException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Document document = arguments.LoadProject != null ? Document.Load(arguments.LoadProject) : new Document();
            if (arguments.ExePath != null)
            {
                ApplicationProfilerEngine engine = new ApplicationProfilerEngine();
                engine.AnalyzedApplication = AnalyzedApplication.Construct(
                    arguments.ExePath, string.Join(" ", arguments.Parameters), arguments.StartInPath, true);
                engine.StartAnalysis();
                // Polls every 100 ms until the engine reports that analysis has finished;
                // StopAnalysis is called only after that.
                while (engine.IsAnalysisRunning)
                {
                    Thread.Sleep(100);
                }
                engine.StopAnalysis();

                // A fresh Document is built here, discarding any project loaded above.
                document = new Document();
                document.ProfilingStatistics.WasAutomated = true;
                document.RootApplication = engine.AnalyzedApplication;
                document.ProfilingResults = engine.Storage;
            }
            if (arguments.SaveProject != null)
            {
                document.Save(arguments.SaveProject);
            }

            // The view is built with default Options.
            View view = document.ConstructView(new Options());
            if (arguments.FlexConfig != null)
            {
                File.WriteAllLines(arguments.FlexConfig, view.FlexConfigFile_Ini);
            }
            else
            {
                // Without a target file, the config lines are printed to standard output ahead of
                // the meta lines.
                view.FlexConfigFile_Ini.ForEach(Console.WriteLine);
            }
            view.FlexConfigFile_Meta.ForEach(Console.WriteLine);
            return 0;
        }
    }
}
