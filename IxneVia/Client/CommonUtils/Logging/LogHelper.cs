/*
 * Creates a file logger tagged with the calling class's name or with the process name.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace IxneVia.Client.CommonUtils.Logging
{
    public static class LogHelper
    {
        /// <summary>
        /// With useCallerName, lines carry the calling class's name; otherwise the process's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetLogger(bool useCallerName = true)
        {
            string source = Process.GetCurrentProcess().ProcessName;
            if (useCallerName)
            {
                // NoInlining keeps frame 1 on the real caller, where inlining could name the
                // caller's caller; a static field initializer runs in its class's static
                // constructor, whose declaring type is still that class.
                MethodBase caller = new StackFrame(1).GetMethod();
                if (caller != null && caller.DeclaringType != null)
                {
                    source = caller.DeclaringType.Name;
                }
            }
            return new FileLogger(source);
        }
    }
}
