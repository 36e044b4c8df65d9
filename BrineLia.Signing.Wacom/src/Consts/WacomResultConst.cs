/*
 * Result status strings that match the OK and Error texts documented for WacomResult.Result.
 */
namespace BrineLia.Signing.Wacom.Consts
{
    public static class WacomResultConst
    {
        public const string Ok = "OK";
        public const string Error = "Error";        
    }
}
