/*
 * Collects assemblies and ready-made instances, then builds one Autofac container from them and
 * returns the AutofacServiceResolver resolved from it. WithAssembly and the WithInstance overloads
 * are chained first, and Configure is called once at the end. Each assembly has its types
 * registered as themselves and its modules loaded. Each instance is registered under every service
 * type gathered for it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public class ApplicationConfigurator
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();
        /// <summary>
        /// Keyed by the instance, so repeated WithInstance calls on one object extend one type list
        /// rather than registering it twice. For example, WithInstance&lt;IA&gt;(x) then
        /// WithInstance&lt;IB&gt;(x) leaves x mapped to [IA, IB].
        /// </summary>
        private readonly Dictionary<object, List<Type>> _instances = new Dictionary<object, List<Type>>();

        private bool _isConfigured;

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            // Adding the same assembly twice throws rather than being ignored.
            if (_assemblies.Contains(assembly))
            {
                throw new InvalidOperationException(
                    $"You cannot add the same assembly {assembly} to one application controller twice. Remove the duplicated `Configure` call.");
            }

            _assemblies.Add(assembly);

            return this;
        }

        public ApplicationConfigurator WithInstance(object instance)
        {
            return WithInstance(instance, instance.GetType());
        }

        public ApplicationConfigurator WithInstance<TService>(object instance)
        {
            return WithInstance(instance, typeof(TService));
        }

        public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (!_instances.TryGetValue(instance, out List<Type> types))
            {
                types = new List<Type>();

                _instances.Add(instance, types);
            }

            types.AddRange(serviceTypes);

            return this;
        }

        public IServiceLocator Configure()
        {
            if (_isConfigured)
            {
                throw new InvalidOperationException("The application can only be configured once.");
            }

            ContainerBuilder containerBuilder;
            IContainer resultContainer = null;

            containerBuilder = new ContainerBuilder();

            // The flag is set before any registration or Build. A Configure that fails partway
            // still blocks a second attempt.
            _isConfigured = true;

            containerBuilder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

            // The lambda reads resultContainer when IContainer is resolved, not now. It therefore
            // returns the container assigned after Build below.
            containerBuilder.Register(context => resultContainer).As<IContainer>();
            AddAssemblies(containerBuilder);

            // These registrations come after the assembly scans. Under Autofac's default where the
            // last registration wins, a supplied instance overrides a scanned type for the same
            // service.
            _instances.Each(
                kvp => containerBuilder
                    .RegisterInstance(kvp.Key)
                    .As(kvp.Value.ToArray()));

            resultContainer = containerBuilder.Build();

            return resultContainer.Resolve<AutofacServiceResolver>();
        }

        private void AddAssemblies(ContainerBuilder containerBuilder)
        {
            foreach (var assembly in _assemblies)
            {
                // Scanned types get one instance per lifetime scope and are exposed only as their
                // own concrete type, not as their interfaces.
                containerBuilder.RegisterAssemblyTypes(assembly).InstancePerLifetimeScope().AsSelf();
                containerBuilder.RegisterAssemblyModules(assembly);
            }
        }
    }
}
