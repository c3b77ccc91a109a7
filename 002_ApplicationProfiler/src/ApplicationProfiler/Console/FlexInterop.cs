using System;
using System.Runtime.InteropServices;

namespace ApplicationProfiler.Console
{
    /// <summary>
    /// So called "callback" functions for FlexEngine.dll
    /// </summary>
    internal struct FlexCallback
    {
        /// <summary>
        /// Passed by ref to native code, so field order and sizes must stay as they are. The
        /// default instance leaves every field zero.
        /// </summary>
        private IntPtr dummy1;
        private IntPtr dummy2;
        private IntPtr dummy3;
        private IntPtr dummy4;
        private Int64 dummy5;
    }

    /// <summary>
    /// Provides an interop that communicates with FlexEngine native library via P/Invoke calls
    /// </summary>
    internal static class FlexEngineInterop
    {
        /// <summary>
        /// Main treats any nonzero return as failure.
        /// </summary>
        [DllImport("FlexEngine.dll", CharSet = CharSet.Unicode, EntryPoint = "Process")]
        public static extern int Process(string cmdLine, ref FlexCallback callback);
    }
}
