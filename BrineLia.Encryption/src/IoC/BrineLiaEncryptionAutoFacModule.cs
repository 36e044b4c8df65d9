/*
 * Registers the password recipient factory and the encryption service with Autofac, so resolving
 * IEncryptionService injects that factory.
 */
using Autofac;
using BrineLia.Encryption.Services;

namespace BrineLia.Encryption.IoC
{
    public class BrineLiaEncryptionAutoFacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PasswordRecipientFactory>().As<IRecipientFactory>();
            builder.RegisterType<EncryptionService>().As<IEncryptionService>();
        }
    }
}
