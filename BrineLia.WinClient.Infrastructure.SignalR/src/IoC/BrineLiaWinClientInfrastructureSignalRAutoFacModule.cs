/*
 * Registers DranoTiaServerHubProxy with Autofac as the single shared instance served for
 * IDranoTiaServerHubProxy.
 */
using Autofac;

namespace BrineLia.WinClient.Infrastructure.SignalR.IoC
{
  public class BrineLiaWinClientInfrastructureSignalRAutoFacModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<DranoTiaServerHubProxy>().As<IDranoTiaServerHubProxy>().SingleInstance();
    }
  }
}
