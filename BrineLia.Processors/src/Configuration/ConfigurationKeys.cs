/*
 * Holds string constants naming configuration entries for pen drawing, input and output size and
 * resolution, alignment, pressure level, and a presentation slides folder with a name pattern.
 * Each value equals its field name in PascalCase, unlike the camelCase keys in ConfigAttributes,
 * so keys from the two classes are not interchangeable.
 */
namespace BrineLia.Processors.Configuration
{
    public static class ConfigurationKeys
    {
        public const string MaxPenThickness = "MaxPenThickness";

        public const string FitSignatureSize = "FitSignatureSize";

        public const string InputWidth = "InputWidth";

        public const string InputHeight = "InputHeight";

        public const string InputXPpi = "InputXPpi";

        public const string InputYPpi = "InputYPpi";

        public const string OutputWidth = "OutputWidth";

        public const string OutputHeight = "OutputHeight";

        public const string OutputXPpi = "OutputXPpi";

        public const string OutputYPpi = "OutputYPpi";

        public const string PenColor = "PenColor";

        public const string AlignType = "AlignType";

        public const string MaxPressureLevel = "MaxPressureLevel";

        public const string PresentationSlidesFolderPath = "PresentationSlidesFolderPath";

        public const string PresentationSlideNameRegex = "PresentationSlideNameRegex";
    }
}
