namespace BrineLia.WinClient.WinCore.Resources
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("BrineLia.WinClient.WinCore.Resources.Resources", typeof(Resources).Assembly));

        internal static string ApplicationInstanceAlreadyRunning => ResourceManager.GetString("ApplicationInstanceAlreadyRunning");

        internal static string ApplicationInitiationErrorMessageboxHeader => ResourceManager.GetString("ApplicationInitiationErrorMessageboxHeader");
    }
}
