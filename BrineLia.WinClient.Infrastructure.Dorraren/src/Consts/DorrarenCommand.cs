/*
 * Holds four command names as string constants, so code that compares or sends them shares one
 * spelling.
 */
namespace BrineLia.WinClient.Infrastructure.Dorraren.Consts
{
    public static class DorrarenCommand
    {
        public const string GetCurrentState = "getCurrentState";
        public const string SendCommand = "sendCommand";
        public const string StartSigning = "startSigning";
        public const string QueryServiceAvailability = "queryServiceAvailability";
    }
}
