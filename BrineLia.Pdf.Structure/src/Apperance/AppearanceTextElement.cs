/*
 * An appearance element that carries text with an integer font size.
 */
using System;

namespace BrineLia.Pdf.Structure.Apperance
{
    [Serializable]
    public class AppearanceTextElement : AppearanceElement
    {
        public string Text { get; set; }

        public int FontSize { get; set; } 
    }
}
