/*
 * String tags that separate progress kinds: visual signature data versus the outside state.
 */
namespace BrineLia.Signing.Wacom.Consts
{
    public static class WacomProgressType
    {
        public const string VisualData = "visualData";
        public const string Outside = "outside";
    }
}
