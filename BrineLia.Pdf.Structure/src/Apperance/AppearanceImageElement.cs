/*
 * An appearance element whose content is raw image bytes.
 */
using System;

namespace BrineLia.Pdf.Structure.Apperance
{
    [Serializable]
    public class AppearanceImageElement : AppearanceElement
    {
        public byte[] ImageBytes { get; set; } 
    }
}
