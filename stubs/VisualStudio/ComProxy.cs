// Stand-in for Visual Studio (not a rebuild of it): makes a plain object answer as Visual Studio's COM interfaces
// (EnvDTE, IVs*), so that the project's own code can run here.
namespace VisualStudio
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    /// <summary>
    /// A transparent proxy for one or more interfaces whose calls go to the public members of a plain target object of
    /// the same name and parameter count. A member the target lacks throws NotSupportedException naming it.
    /// </summary>
    public class ComProxy : RealProxy, IRemotingTypeInfo
    {
        private readonly object target;
        private readonly Type[] interfaces;

        private ComProxy(Type main, object target, Type[] interfaces) : base(main)
        {
            this.target = target;
            this.interfaces = interfaces;
        }

        /// <summary> Makes <paramref name="target"/> answer as <typeparamref name="T"/> and the other interfaces given. </summary>
        public static T Create<T>(object target, params Type[] more)
        {
            return (T)new ComProxy(typeof(T), target, new[] { typeof(T) }.Concat(more).ToArray()).GetTransparentProxy();
        }

        /// <summary> The object behind a proxy made here, or the object itself. </summary>
        public static object TargetOf(object proxy)
        {
            var real = proxy != null && RemotingServices.IsTransparentProxy(proxy) ? RemotingServices.GetRealProxy(proxy) as ComProxy : null;
            return real == null ? proxy : real.target;
        }

        public string TypeName
        {
            get { return interfaces[0].FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return interfaces.Any(i => fromType.IsAssignableFrom(i)) || fromType.IsInstanceOfType(target);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = call.Args;
            try
            {
                if (call.MethodName == "GetType" && args.Length == 0)
                {
                    return new ReturnMessage(interfaces[0], null, 0, call.LogicalCallContext, call);
                }
                MethodInfo method = FindMethod(call);
                if (method == null)
                {
                    throw new NotSupportedException(string.Format("The Visual Studio stand-in does not answer {0}.{1}.", call.MethodBase.DeclaringType.Name, call.MethodName));
                }
                object result = method.Invoke(target, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        private MethodInfo FindMethod(IMethodCallMessage call)
        {
            var parameters = call.MethodBase.GetParameters();
            var candidates = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == call.MethodName && m.GetParameters().Length == parameters.Length)
                .ToList();
            if (candidates.Count <= 1)
            {
                return candidates.FirstOrDefault();
            }
            return candidates.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameters.Select(p => p.ParameterType)))
                ?? candidates[0];
        }
    }
}
