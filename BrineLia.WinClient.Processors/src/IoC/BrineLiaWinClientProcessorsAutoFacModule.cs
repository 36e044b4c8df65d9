/*
 * Autofac module whose Load registers nothing, so adding it has no effect.
 */
using Autofac;

namespace BrineLia.WinClient.Processors.IoC
{
    public class BrineLiaWinClientProcessorsAutoFacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
        }
    }
}
