/*
 * Names the configuration keys whose values the AutoFac module reads to build the IPC handler: two
 * event names, three shared-memory names and the shared memory size.
 */
namespace BrineLia.WinClient.Infrastructure.Dorraren.Configuration
{
    public static class ConfigurationKeys
    {

        public const string IpcInputReadyEventName = "IpcInputReadyEventName";
        public const string IpcOutputReadyEventName = "IpcOutputReadyEventName";
        public const string IpcInputFileName= "IpcInputFileName";
        public const string IpcOutputFileName = "IpcOutputFileName";
        public const string IpcIamHereFileName = "IpcIamHereFileName";
        public const string IpcMaxSharedMemorySize = "IpcMaxSharedMemorySize";
    }
}
