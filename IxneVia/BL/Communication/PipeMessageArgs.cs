using System;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// One method call crossing the pipe: the method's name and all its arguments.
    /// </summary>
    [Serializable]
    public class PipeMessageArgs
    {
        public PipeMessageArgs(string methodName, object[] args)
        {
            MethodName = methodName;
            Args = args;
        }

        public string MethodName { get; private set; }

        public object[] Args { get; private set; }
    }
}
