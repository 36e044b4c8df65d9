/*
 * Abstract base for form fields: a type label, a name, the owning page and a position box. Width
 * and height are derived from the box corners. Subclass constructors overwrite the default "Field"
 * label.
 */
using System;

namespace BrineLia.Pdf.Structure.Fields
{
    [Serializable]
    public abstract class Field
    {
        public string Type { get; protected set; }
        public string Name { get; private set; }
        public Page Page { get; private set; }
        public Box Position { get; private set; }

        public double Width
        {
            // For example, LLX 100 and URX 250 give a width of 150.
            get { return Position.URX - Position.LLX; }
        }
        
        public double Height
        {
            get { return Position.URY - Position.LLY; }
        }

        public Field(string name, Page page, Box position)
        {
            Type = "Field";
            Name = name;
            Page = page;
            Position = position;
        }

        public override string ToString()
        {
            return string.Format("T:{0}\tN:{1}\tP:{2}\t{3}",Type,Name,Page.Order,Position);
        }
    }
}
