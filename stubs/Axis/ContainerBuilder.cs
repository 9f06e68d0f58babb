// Stand-in for the maker's Axis library: dependency injection by assembly scanning, handing on to Autofac.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;

namespace Axis.DependencyInjection
{
    /// <summary>
    /// A built container that creates the registered types.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Creates or returns the service <typeparamref name="T"/>, with its dependencies.
        /// </summary>
        T Resolve<T>();
    }

    public class ContainerBuilder
    {
        private readonly Autofac.ContainerBuilder builder = new Autofac.ContainerBuilder();
        private readonly List<Type> excludedTypes = new List<Type>();

        /// <summary>
        /// Keeps these types, and the classes that implement them, out of the registrations.
        /// </summary>
        public void ExcludedTypes(params Type[] types)
        {
            this.excludedTypes.AddRange(types);
        }

        /// <summary>
        /// Registers every class of the named assemblies as itself and as its interfaces.
        /// </summary>
        public void RegisterAllTypesInAssemblies(params string[] assemblyNames)
        {
            this.builder.RegisterAssemblyTypes(assemblyNames.Select(Assembly.Load).ToArray())
                .Where(type => !this.excludedTypes.Any(excluded => excluded.IsAssignableFrom(type) || type.IsClosedTypeOf(excluded)))
                .AsSelf()
                .AsImplementedInterfaces();
        }

        public IContainer Build()
        {
            return new Container(this.builder.Build());
        }

        private class Container : IContainer
        {
            private readonly Autofac.IContainer container;

            public Container(Autofac.IContainer container)
            {
                this.container = container;
            }

            public T Resolve<T>()
            {
                return this.container.Resolve<T>();
            }
        }
    }
}
