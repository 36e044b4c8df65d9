/*
 * Names the configuration setting key for signing fake mode.
 */
namespace BrineLia.Signing.Configuration
{
    public static class ConfigurationKeys
    {
        public const string SigningFakeMode = "SigningFakeMode";
    }
}
