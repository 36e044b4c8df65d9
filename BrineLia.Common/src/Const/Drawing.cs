/*
 * Holds one shared drawing constant, the PressureLevels value.
 */
namespace BrineLia.Common.Const
{
    public static class Drawing
    {
        public const int PressureLevels = 1023;
    }
}
