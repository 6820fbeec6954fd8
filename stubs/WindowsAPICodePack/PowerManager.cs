// Stand-in for the Windows API Code Pack's PowerManager
// (Microsoft.WindowsAPICodePack.ApplicationServices), with only IsMonitorOn and IsMonitorOnChanged.
// It watches no display: the monitor reads as on and the event is never raised.
using System;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    public static class PowerManager
    {
        public static bool IsMonitorOn
        {
            get { return true; }
        }

        /// <summary>Raised when the display turns off or back on; this stand-in sees no change.</summary>
        public static event EventHandler IsMonitorOnChanged { add { } remove { } }
    }
}
