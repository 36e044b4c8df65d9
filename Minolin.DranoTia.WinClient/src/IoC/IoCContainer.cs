using Autofac;
using Autofac.Core;
using Minolin.DranoTia.WinClient.Configuration;

namespace Minolin.DranoTia.WinClient.IoC
{
    /// <summary>
    /// Implements simple caching
    /// </summary>
    public static class IoCContainer
    {
        /// <summary>
        /// Do not access this directly. Access via <see cref="Container"/>
        /// </summary>
        private static IContainer _container;

        public static IContainer Container
        {
            // The container is built lazily on first read and cached; this check is not locked, so
            // two threads reading it first can each build a container and one is kept.
            get { return _container ?? (_container = ConstructContainer()); }
        }

        private static IContainer ConstructContainer()
        {
            var builder = new ContainerBuilder();

            // Every registration comes from this one module, so a service missing from it cannot
            // be resolved anywhere.
            builder.RegisterModule<IxnezoDranoTiaWinClientAutofacModule>(); // register all app modules

            return builder.Build();
        }
    }
}
