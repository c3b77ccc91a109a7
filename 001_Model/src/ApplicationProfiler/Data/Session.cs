/*
 * Starts the analysed application as a child process and records into the shared Storage what
 * changes while it runs. Start must come first: it creates the driver, whose snapshot is taken
 * when it is constructed and so before the launch, and it creates the process that GetSessionInfo
 * and Stop rely on. Stop only turns the driver's differences into events and does not end the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ApplicationProfiler.Model;

namespace ApplicationProfiler.Data
{
    public class Executable
    {
        public int Pid;

        public string Path;
    }

    /// <summary>
    /// One monitoring session: starts the analysed application and records what it does into the
    /// storage until it is stopped.
    /// </summary>
    public class Session
    {
        readonly AnalyzedApplication _application;
        readonly Storage _storage;
        Process _process;
        MonitoringDriver _driver;

        public Session(AnalyzedApplication application, Storage storage)
        {
            _application = application;
            _storage = storage;
        }

        public void Start()
        {
            // Generator needs this to tell paths inside the user profile from paths outside it.
            _storage.UserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Created before Process.Start so that its baseline does not yet include anything the
            // application changes.
            _driver = new MonitoringDriver();

            ProcessStartInfo info = new ProcessStartInfo(_application.PathToExecutable, _application.CommandLineArguments);
            info.WorkingDirectory = _application.WorkingDirectory;
            info.UseShellExecute = false;
            _process = Process.Start(info);

            _application.Pid = _process.Id;
            // This first event is the root itself; Generator leaves it out of the child processes
            // because its path matches the root's executable path.
            _storage.ProcessEvents.Add(new ProcessEvent { Path = _application.PathToExecutable, PathFull = System.IO.Path.GetFullPath(_application.PathToExecutable) });
        }

        public List<Executable> GetSessionInfo()
        {
            List<Executable> running = new List<Executable>();
            // Once the process has exited, the list is empty.
            if (!_process.HasExited)
            {
                running.Add(new Executable { Pid = _process.Id, Path = _application.PathToExecutable });
            }
            return running;
        }

        public void Stop()
        {
            _driver.Stop(_storage);
        }
    }
}
