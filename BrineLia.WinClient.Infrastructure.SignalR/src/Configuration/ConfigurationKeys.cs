/*
 * Names the configuration settings that hold the DranoTia server URL and its SignalR hub name.
 */
namespace BrineLia.WinClient.Infrastructure.SignalR.Configuration
{
  public static class ConfigurationKeys
  {
    public const string DranoTiaServerUrl = "DranoTiaServerUrl";
    public const string DranoTiaServerSignalrHubName = "DranoTiaServerSignalrHubName";
  }
}
