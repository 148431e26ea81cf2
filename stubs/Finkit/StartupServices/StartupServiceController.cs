// Stand-in for the outside shared library's startup service registry and controller.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Finkit.ManicTime.Shared.StartupServices
{
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        public List<Type> ServiceTypes { get; } = new List<Type>();

        public void Add<T>() where T : IStartupService => ServiceTypes.Add(typeof(T));
    }

    /// <summary>
    /// Resolves each registered service just before starting it, so a service may depend on what an earlier one
    /// registered; stops the started ones in reverse order.
    /// </summary>
    public class StartupServiceController
    {
        private readonly StartupServiceRegistry registry;
        private readonly IContainer container;
        private readonly List<IStartupService> started = new List<IStartupService>();

        public StartupServiceController(StartupServiceRegistry registry, IContainer container)
        {
            this.registry = registry;
            this.container = container;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var serviceType in registry.ServiceTypes)
            {
                var service = (IStartupService)container.Resolve(serviceType);
                started.Add(service);
                var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                if (result != StartupServiceStartResult.Success)
                    return result;
            }

            return StartupServiceStartResult.Success;
        }

        public async Task StopAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeoutSource.CancelAfter(timeout);
                for (var i = started.Count - 1; i >= 0; i--)
                    await started[i].StopAsync(timeoutSource.Token).ConfigureAwait(false);
            }

            started.Clear();
        }
    }

    /// <summary>One registry per container, under its interface too.</summary>
    public class StartupServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartupServiceRegistry>().AsSelf().As<IStartupServiceRegistry>().SingleInstance();
        }
    }
}
