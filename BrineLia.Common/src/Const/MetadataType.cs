/*
 * Type tags for metadata values, each a '#' followed by one letter: string, binary, date, float
 * and integer.
 */
namespace BrineLia.Common.Const
{
    public static class MetadataType
    {
        public const string StringType = "#S";
        public const string BinaryType = "#B";
        public const string DateType = "#D";
        public const string FloatType = "#F";
        public const string IntegerType = "#I";
    }
}
