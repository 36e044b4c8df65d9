/*
 * Abstract base for placed appearance content: integer left and top offsets plus a float width and
 * height. Subclasses supply the content.
 */
using System;

namespace BrineLia.Pdf.Structure.Apperance
{
    [Serializable]
    public abstract class AppearanceElement
    {   
        public int LeftOffsetX { get; set; }
        
        public int TopOffsetY { get; set; } 

        public float Width { get; set; } 
        
        public float Height { get; set; } 

        protected AppearanceElement()
        {
            
        }
    }
}
