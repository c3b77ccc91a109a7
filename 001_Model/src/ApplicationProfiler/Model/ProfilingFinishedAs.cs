/*
 * Lists the three ways a profiling run can end: closed manually, closed automatically, or killed
 * after a timeout.
 */
namespace ApplicationProfiler.Model
{
    public enum ProfilingFinishedAs
    {
        ProcessClosedManually,
        ProcessClosedAutomatically,
        ProcessKilledAfterTimeout,
    }
}
