using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// Stands in front of a MarshalByRefObject: every call made on it is sent through the pipe as one
    /// PipeMessageArgs and the object's own method is not run.
    /// </summary>
    public class InvokingProxy : RealProxy
    {
        private readonly INamedPipe m_Pipe;

        private InvokingProxy(Type type, INamedPipe pipe)
            : base(type)
        {
            m_Pipe = pipe;
        }

        public static T Wrap<T>(T target, INamedPipe pipe) where T : MarshalByRefObject
        {
            return (T)new InvokingProxy(target.GetType(), pipe).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                m_Pipe.PushMessage(new PipeMessageArgs(call.MethodName, call.Args));
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }
}
