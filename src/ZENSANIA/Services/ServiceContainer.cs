using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ExceptionHandling;

namespace ZENSANIA.Services
{
    public interface IServiceBridger
    {
        object InvokeMethod(Type serviceType, MethodBase method, object[] args);
    }

    /// <summary>
    /// Hands out services as proxies whose calls go to a bridger, and keeps the services that this
    /// process implements itself.
    /// </summary>
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static T GetService<T>(IServiceBridger bridger)
        {
            return (T)new ServiceProxy(typeof(T), bridger).GetTransparentProxy();
        }

        public static void AddService<T>(T service)
        {
            lock (services)
                services[typeof(T)] = service;
        }

        internal static object FindService(Type serviceType)
        {
            object service;
            lock (services)
                services.TryGetValue(serviceType, out service);
            return service;
        }

        /// <summary>
        /// Every call becomes the bridger's InvokeMethod for the service type; an exception reaches
        /// the caller as it is. The proxy also casts to any other interface, whose calls take the
        /// same way.
        /// </summary>
        private class ServiceProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly Type serviceType;
            private readonly IServiceBridger bridger;

            public ServiceProxy(Type serviceType, IServiceBridger bridger)
                : base(serviceType)
            {
                this.serviceType = serviceType;
                this.bridger = bridger;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    object result = bridger.InvokeMethod(serviceType, call.MethodBase, call.Args);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            public string TypeName
            {
                get { return serviceType.AssemblyQualifiedName; }
                set { }
            }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }
        }
    }

    /// <summary>
    /// Invokes the method on the service registered in this process for the service type.
    /// </summary>
    public class DirectServiceBridger : IServiceBridger
    {
        public object InvokeMethod(Type serviceType, MethodBase method, object[] args)
        {
            object service = ServiceContainer.FindService(serviceType);
            if (service == null)
                throw new InvalidOperationException(string.Format("No service is registered for {0}.", serviceType.FullName));

            try
            {
                return method.Invoke(service, args);
            }
            catch (Exception e)
            {
                throw ExceptionUnwrapper.LogAndUnwrap(e);
            }
        }
    }
}
