// Stand-in for the development environment (Visual Studio), for running the add-in here: one proxy
// hands out each of the environment's interfaces and forwards every call by member name to a small
// plain class (get_X / set_X for a property), so that no interface is implemented member by member.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VsHost
{
    public class StandIn : RealProxy, IRemotingTypeInfo
    {
        public readonly object Target;

        StandIn(Type type, object target) : base(type) { Target = target; }

        /// <summary>The object seen as interface T, forwarding to target.</summary>
        public static T Of<T>(object target) { return (T)new StandIn(typeof(T), target).GetTransparentProxy(); }

        /// <summary>The plain object behind a stand-in, or obj itself.</summary>
        public static object Unwrap(object obj)
        {
            StandIn proxy = obj != null && RemotingServices.IsTransparentProxy(obj) ? RemotingServices.GetRealProxy(obj) as StandIn : null;
            return proxy == null ? obj : proxy.Target;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o) { return true; }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            for (int i = 0; i < args.Length; i++)
                args[i] = Unwrap(args[i]);
            MethodInfo method = Target.GetType().GetMethod(call.MethodName);
            if (method == null)
                return new ReturnMessage(new NotImplementedException(Target.GetType().Name + "." + call.MethodName), call);
            try
            {
                object result = method.Invoke(Target, args);
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                if (result != null && returnType.IsInterface && !returnType.IsInstanceOfType(result))
                    result = new StandIn(returnType, result).GetTransparentProxy();
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
