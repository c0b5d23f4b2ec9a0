// Stand-in for Unity.WebApi.UnityDependencyResolver (package Unity.WebAPI): Web API's IDependencyResolver over a Unity container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;

namespace Unity.WebApi
{
    /// <summary>Web API asks for controllers and its own services here. Interfaces and abstract types come from the
    /// container only when registered (otherwise null, so Web API uses its defaults); concrete types are built by the
    /// container with their constructor dependencies. Each request scope is a child container.</summary>
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object GetService(Type serviceType)
        {
            if ((serviceType.IsInterface || serviceType.IsAbstract) && !_container.IsRegistered(serviceType))
                return null;
            try
            {
                return _container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _container.ResolveAll(serviceType).ToList();
            }
            catch (ResolutionFailedException)
            {
                return Enumerable.Empty<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            return new UnityDependencyResolver(_container.CreateChildContainer());
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
