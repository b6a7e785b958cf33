using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Tallerel.Proxies
{
    /// <summary>
    /// A proxy that passes every call on to a target object by reflection, and lets a subclass
    /// see each call before it is made (<see cref="OnMethodCall"/>) and see or replace its
    /// result afterwards (<see cref="OnMethodReturn"/>).
    /// </summary>
    public abstract class InterceptionProxy : RealProxy
    {
        private readonly object _target;

        protected InterceptionProxy(Type type, object target)
            : base(type)
        {
            _target = target;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            OnMethodCall(call);

            IMethodReturnMessage result;
            var args = call.Args;
            try
            {
                var returnValue = call.MethodBase.Invoke(_target, args);
                result = new ReturnMessage(returnValue, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                result = new ReturnMessage(ex.InnerException, call);
            }

            return OnMethodReturn(call, result);
        }

        /// <summary>
        /// Called before the target is called; does nothing by default.
        /// </summary>
        protected virtual void OnMethodCall(IMethodCallMessage callMsg)
        {
        }

        /// <summary>
        /// Called after the target returned or threw; returns the message given to the caller,
        /// by default <paramref name="retMsg"/> itself.
        /// </summary>
        protected virtual IMethodReturnMessage OnMethodReturn(IMethodCallMessage call, IMethodReturnMessage retMsg)
        {
            return retMsg;
        }
    }
}
