/*
 * Registers the controller's DAOs, services and connection as singletons in the container. It also
 * builds factories for interfaces that have no implementation class. Each such factory is a Castle
 * proxy that intercepts every method call. Each call creates a new object of the method's return
 * type: the call's arguments fill constructor parameters by type, and the container supplies the
 * rest.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Castle.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using NeuroNodeController.Bluetooth.Handlers;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Services;
using NeuroNodeController.Data;
using NeuroNodeController.Data.Daos;
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Bluetooth.ServiceCollectionExtensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoFactory<TFactory>(this IServiceCollection services)
            where TFactory : class
        {
            // The proxy is built once, when the singleton is first resolved.
            services.AddSingleton<TFactory>(CreateFactory<TFactory>);
            return services;
        }

        public static IServiceCollection AddNeuroNodeController(this IServiceCollection services)
        {
            services.AddSingleton<IAppConfiguration, AppConfiguration>();
            services.AddSingleton<INeuroNodeInfoDao, NeuroNodeInfoDao>();
            services.AddSingleton<INeuroNodeProfileDao, NeuroNodeProfileDao>();
            services.AddAutoFactory<INotificationHandlerFactory>();
            services.AddSingleton<IHandlerFactory, HandlerFactory>();
            services.AddSingleton<INeuroNodeInfoService, NeuroNodeInfoService>();
            services.AddSingleton<INeuroNodeConnection, NeuroNodeConnection>();
            services.AddSingleton<INeuroNodeService, NeuroNodeService>();
            return services;
        }

        private static TFactory CreateFactory<TFactory>(IServiceProvider serviceProvider) where TFactory : class
        {
            var generator = new ProxyGenerator();
            return generator.CreateInterfaceProxyWithoutTarget<TFactory>(
                new FactoryInterceptor(serviceProvider));
        }
     
        private class FactoryInterceptor : IInterceptor
        {
            private readonly IServiceProvider _serviceProvider;
            private readonly ConcurrentDictionary<MethodInfo, ObjectFactory> _factories;

            public FactoryInterceptor(IServiceProvider serviceProvider)
            {
                _serviceProvider = serviceProvider;
                _factories = new ConcurrentDictionary<MethodInfo, ObjectFactory>();
            }

            public void Intercept(IInvocation invocation)
            {
                // The ObjectFactory for each interface method is built once and cached. Concurrent
                // first calls may build it twice, but only one copy is kept.
                ObjectFactory factory = _factories.GetOrAdd(invocation.Method, CreateFactory);
                invocation.ReturnValue = factory(_serviceProvider, invocation.Arguments);
            }

            private ObjectFactory CreateFactory(MethodInfo method)
            {
                Type[] argumentTypes = method.GetParameters()
                    .Select(p => p.ParameterType)
                    .ToArray();

                // If no constructor of the return type accepts these argument types,
                // ActivatorUtilities throws when this factory is built, which happens on the first
                // call to that method.
                return ActivatorUtilities.CreateFactory(method.ReturnType, argumentTypes);
            }
        }
    }
}
