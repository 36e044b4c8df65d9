/*
 * Holds the names of the server hub methods this client invokes: handling events, registering the
 * client's workflow manager and looking up stored data.
 */
namespace BrineLia.WinClient.Infrastructure.SignalR.Consts
{
  public static class DranoTiaServerHubActions
  {
    public const string HandleEvent = "HandleEvent";
    public const string RegisterClientWorkflowManager = "RegisterClientWorkflowManager";
    public const string OpenStoreGetData = "OpenStoreGetData";
  }
}
