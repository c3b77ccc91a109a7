using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ApplicationProfiler.Console
{
    /// <summary>
    /// Sequential layout matches the native struct passed by reference. It is left zeroed here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct FlexCallback
    {
        IntPtr dummy1, dummy2, dummy3, dummy4;
        long dummy5;
    };

    static class FlexEngineInterop
    {
        [DllImport("FlexEngine.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 Process(string cmdLine,
            ref FlexCallback callback);
    }
}
