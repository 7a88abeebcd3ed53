/*
 * Answers each intercepted call with a newly built object of the called method's return type.
 */
using Castle.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public class FactoryInterceptor : IInterceptor
    {
        private readonly IServiceProvider _serviceProvider;

        public FactoryInterceptor(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void Intercept(IInvocation invocation)
        {
            // ActivatorUtilities fills constructor parameters from the call's arguments and
            // resolves the rest from the service provider; each call yields a fresh instance.
            invocation.ReturnValue = ActivatorUtilities.CreateInstance(_serviceProvider, invocation.Method.ReturnType, invocation.Arguments);
        }
    }
}
