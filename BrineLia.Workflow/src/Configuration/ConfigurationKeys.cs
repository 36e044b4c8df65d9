/*
 * Names the configuration keys for the entity and timeout-queue storage paths.
 */
namespace BrineLia.Workflow.Configuration
{
    public static class ConfigurationKeys
    {
        public const string WfEntityStoragePath = "WfEntityStoragePath";
        public const string TimeoutQueueStoragePath = "TimeoutQueueStoragePath";
    }
}
