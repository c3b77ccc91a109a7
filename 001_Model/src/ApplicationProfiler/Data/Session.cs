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
        readonly List<Process> _processes = new List<Process>();
        MonitoringDriver _driver;

        public Session(AnalyzedApplication application, Storage storage)
        {
            _application = application;
            _storage = storage;
        }

        public void Start()
        {
            _storage.UserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            _driver = new MonitoringDriver();

            ProcessStartInfo info = new ProcessStartInfo(_application.PathToExecutable, _application.CommandLineArguments);
            info.WorkingDirectory = _application.WorkingDirectory;
            info.UseShellExecute = false;
            Process process = Process.Start(info);
            _processes.Add(process);

            _application.Pid = process.Id;
            _storage.ProcessEvents.Add(new ProcessEvent { Path = _application.PathToExecutable, PathFull = System.IO.Path.GetFullPath(_application.PathToExecutable) });
        }

        public List<Executable> GetSessionInfo()
        {
            List<Executable> running = new List<Executable>();
            foreach (Process process in _processes)
            {
                if (!process.HasExited)
                {
                    running.Add(new Executable { Pid = process.Id, Path = process.StartInfo.FileName });
                }
            }
            return running;
        }

        public void Stop()
        {
            if (_driver != null)
            {
                _driver.Stop(_storage);
                _driver = null;
            }
        }
    }
}
