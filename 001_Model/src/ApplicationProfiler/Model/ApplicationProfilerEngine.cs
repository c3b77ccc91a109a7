/*
 * Runs profiling sessions for an AnalyzedApplication, which must be assigned before StartAnalysis.
 * StartAnalysis builds a fresh Storage and a Session over it and starts the session. It stores
 * both only after Start returns, so a start that throws leaves the previous ones in place.
 * StopAnalysis stops and drops the session but keeps the storage, so results can still be read
 * after stopping.
 */
using System;
using System.Collections.Generic;
using ApplicationProfiler.Data;
using ApplicationProfiler.Rules;
using System.Timers;

namespace ApplicationProfiler.Model
{
    public class ApplicationProfilerEngine
    {
        private Session _session;
        private Storage _storage;      

        private AnalyzedApplication _analyzedApplication;
        private List<string> _originalMessages;

        public ApplicationProfilerEngine()
        {
            if (IsAnalysisRunning)
                StopAnalysis();
        }

        /// <summary>
        /// Running means a session exists and still reports at least one executable; a session with
        /// no executables counts as stopped.
        /// </summary>
        public bool IsAnalysisRunning
        {
            get
            {
                if (_session == null)
                    return false;

                List<Executable> info = _session.GetSessionInfo();

                if (info.Count == 0) return false;

                return true;
            }
        }

        public Storage Storage
        {
            get
            {
                return _storage;
            }
        }

        public AnalyzedApplication AnalyzedApplication
        {
            get
            {
                return _analyzedApplication;
            }

            set
            {
                _analyzedApplication = value;
            }
        }

        public List<string> MessageLog
        {
            get
            {
                return _originalMessages;
            }
        }

        public void StopAnalysis()
        {
            // An error from stopping reaches the caller; the session is cleared either way.
            try {
                if (_session!=null)
                    _session.Stop();
            } finally {
                this._session = null;
            }
        }

        public void StartAnalysis()
        {            
            Storage storage = new Storage();
            Session s = new Session(_analyzedApplication, storage);

            s.Start();
            
            _session = s;
            _storage = storage;
        }

        private enum State
        {
            Idle,
            WaitingForFirstProcessStart,
            WaitingForAllProcessesFinish,
            AllProcessExited,
        }
    }
}
