// Stand-in for Ninject, which NuGet does not serve here: only the members that LicenseManagerFactory and
// NinjectLoadModule call. Resolution is handed on to Microsoft.Extensions.DependencyInjection.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Extensions.DependencyInjection;
    using Ninject.Modules;

    public interface IKernel : IDisposable
    {
        void Load(params NinjectModule[] modules);
        BindingTo<TService> Bind<TService>();
        TService Get<TService>();
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            Load(modules);
        }

        public void Load(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        public BindingTo<TService> Bind<TService>()
        {
            return new BindingTo<TService>(_bindings);
        }

        /// <summary>
        /// Builds a fresh service provider from all bindings on every call, so each Get sees every
        /// binding made so far. An unbound concrete class makes GetRequiredService throw here,
        /// whereas Ninject would bind it to itself.
        /// </summary>
        public TService Get<TService>()
        {
            IServiceCollection services = new ServiceCollection();
            _bindings.ForEach(b => services.Add(b.ToServiceDescriptor()));
            return services.BuildServiceProvider().GetRequiredService<TService>();
        }

        public void Dispose()
        {
            _bindings.Clear();
        }
    }

    public class BindingTo<TService>
    {
        private readonly List<Binding> _bindings;

        internal BindingTo(List<Binding> bindings)
        {
            _bindings = bindings;
        }

        public Binding To<TImplementation>() where TImplementation : TService
        {
            var binding = new Binding(typeof(TService), typeof(TImplementation));
            _bindings.Add(binding);
            return binding;
        }
    }

    public class Binding
    {
        private readonly Type _service;
        private readonly Type _implementation;
        private readonly Dictionary<string, object> _constructorArguments = new Dictionary<string, object>();

        internal Binding(Type service, Type implementation)
        {
            _service = service;
            _implementation = implementation;
        }

        public Binding WithConstructorArgument(string name, object value)
        {
            _constructorArguments[name] = value;
            return this;
        }

        internal ServiceDescriptor ToServiceDescriptor()
        {
            if (_constructorArguments.Count == 0)
            {
                return ServiceDescriptor.Transient(_service, _implementation);
            }

            return ServiceDescriptor.Transient(_service, provider =>
            {
                var constructor = _implementation.GetConstructors()
                    .First(c => _constructorArguments.Keys.All(name => c.GetParameters().Any(p => p.Name == name)));
                var arguments = constructor.GetParameters()
                    .Select(p => _constructorArguments.TryGetValue(p.Name, out var value) ? value : provider.GetRequiredService(p.ParameterType));
                return constructor.Invoke(arguments.ToArray());
            });
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        internal Ninject.IKernel Kernel { get; set; }

        public abstract void Load();

        protected Ninject.BindingTo<TService> Bind<TService>()
        {
            return Kernel.Bind<TService>();
        }
    }
}
