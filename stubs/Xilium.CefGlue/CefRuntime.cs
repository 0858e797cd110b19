// Stand-in for the CEF runtime as CefGlue (Xilium.CefGlue) exposes it: loading, process roles, settings,
// the message loop and tasks. There is no native engine: every process role runs in this process.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xilium.CefGlue
{
    public static partial class CefRuntime
    {
        private static readonly Queue<CefTask> s_Tasks = new Queue<CefTask>();

        public static void Load()
        {
            // Nothing native to load: the engine's part is this assembly.
        }

        /// <summary>
        /// Returns -1 in the browser process (no "--type" switch); a child runs to completion and
        /// returns its exit code.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application)
        {
            CefCommandLine commandLine = new CefCommandLine(args.Args);
            string processType = commandLine.GetSwitchValue("type");
            if (string.IsNullOrEmpty(processType))
            {
                return -1;
            }

            application.OnBeforeCommandLineProcessing(processType, commandLine);
            application.OnRegisterCustomSchemes(new CefSchemeRegistrar());
            // No browser process sends work here, so the child ends once its queue is empty.
            DoMessageLoopWork();
            return 0;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            application.OnBeforeCommandLineProcessing(string.Empty, new CefCommandLine(args.Args));
            application.OnRegisterCustomSchemes(new CefSchemeRegistrar());
            if (!string.IsNullOrEmpty(settings.CachePath))
            {
                Directory.CreateDirectory(settings.CachePath);
            }
        }

        /// <summary>
        /// Runs posted tasks until none is left (no window keeps the stand-in's loop alive).
        /// </summary>
        public static void RunMessageLoop()
        {
            DoMessageLoopWork();
        }

        public static void DoMessageLoopWork()
        {
            CefTask task;
            while ((task = nextTask()) != null)
            {
                task.Execute();
            }
        }

        public static void Shutdown()
        {
            lock (s_Tasks)
            {
                s_Tasks.Clear();
            }
        }

        public static bool PostTask(CefThreadId threadId, CefTask task)
        {
            lock (s_Tasks)
            {
                s_Tasks.Enqueue(task);
            }
            return true;
        }

        private static CefTask nextTask()
        {
            lock (s_Tasks)
            {
                return s_Tasks.Count > 0 ? s_Tasks.Dequeue() : null;
            }
        }
    }

    public abstract partial class CefTask
    {
        protected internal abstract void Execute();
    }

    public enum CefThreadId
    {
        Renderer
    }

    public enum CefProcessId
    {
        Browser,
        Renderer
    }

    public enum CefLogSeverity
    {
        Default,
        Warning
    }

    public partial class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message) : base(message)
        {
        }
    }

    public sealed partial class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
            Args = args;
        }

        internal string[] Args { get; private set; }
    }

    public sealed partial class CefSettings
    {
        public bool SingleProcess { get; set; }
        public string CachePath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public int UncaughtExceptionStackSize { get; set; }
    }
}
