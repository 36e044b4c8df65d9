/*
 * Autofac module whose Load registers nothing, so loading it adds no components to the container.
 */
using Autofac;

namespace BrineLia.Processors.IoC
{
    public class BrineLiaProcessorsAutoFacModule : Module
    {
        #region Methods

        protected override void Load(ContainerBuilder builder)
        {
        }

        #endregion
    }
}
