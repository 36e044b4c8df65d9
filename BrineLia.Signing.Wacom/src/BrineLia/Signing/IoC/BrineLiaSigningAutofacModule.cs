/*
 * Registers the pad handler, signer and signing form with Autofac as single instances, so each
 * interface resolves to one shared object for the container's lifetime.
 */
using Autofac;
using BrineLia.Signing.Wacom;

namespace BrineLia.Signing.IoC
{
    public class BrineLiaSigningAutoFacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WacomPadHandler>().As<IWacomPadHandler>().SingleInstance();
            builder.RegisterType<WacomSigner>().As<IWacomSigner>().SingleInstance();
            builder.RegisterType<WacomSignForm>().As<ISignForm>().SingleInstance();            
        }
    }
}
