/*
 * Registers the Dorraren service and the IPC handler with Autofac, binding each interface to its
 * one implementation. The handler's six constructor arguments are matched by parameter name and
 * read from configuration when Load runs, not on each resolve.
 */
using Autofac;
using BrineLia.Common.Configuration;
using BrineLia.WinClient.Infrastructure.Dorraren.Configuration;
using BrineLia.WinClient.Infrastructure.Dorraren.Ipc;

namespace BrineLia.WinClient.Infrastructure.Dorraren.IoC
{
    public class BrineLiaWinClientInfrastructureDorrarenAutoFacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Default Autofac lifetime: a new instance on each resolve.
            builder.RegisterType<DorrarenService>().As<IDorrarenService>();

            // Each resolve builds a new IpcHandler, whose constructor fails when the same user's
            // iAmHere mapping still exists; NamedParameter strings must match its parameter names.
            builder.RegisterType<IpcHandler>().As<IIpcHandler>()
                .WithParameters(
                new[]
                {
                    new NamedParameter("inputReadyEventName", DranoTiaConfigurationManager.GetParamValueString(ConfigurationKeys.IpcInputReadyEventName)),
                    new NamedParameter("outputReadyEventName", DranoTiaConfigurationManager.GetParamValueString(ConfigurationKeys.IpcOutputReadyEventName)),
                    new NamedParameter("inputMemoryMappedFileName", DranoTiaConfigurationManager.GetParamValueString(ConfigurationKeys.IpcInputFileName)),
                    new NamedParameter("outputMemoryMappedFileName", DranoTiaConfigurationManager.GetParamValueString(ConfigurationKeys.IpcOutputFileName)),
                    new NamedParameter("iAmHereMemoryMappedFileName", DranoTiaConfigurationManager.GetParamValueString(ConfigurationKeys.IpcIamHereFileName)),
                    new NamedParameter("maxSharedMemorySize", DranoTiaConfigurationManager.GetParamValueInt(ConfigurationKeys.IpcMaxSharedMemorySize))
                });
        }
    }
}
