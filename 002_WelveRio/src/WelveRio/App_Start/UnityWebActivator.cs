using System;
using Unity;

namespace WelveRio
{
    // The application's Unity container, built once; WebApiConfig hands it to Web API as the dependency resolver.
    // Controllers and other concrete classes are built by the container without registration;
    // interfaces that constructors ask for are registered here.
    public static class UnityWebActivator
    {
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() => new UnityContainer());

        public static IUnityContainer UnityContainer
        {
            get { return container.Value; }
        }
    }
}
