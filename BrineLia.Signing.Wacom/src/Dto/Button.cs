/*
 * Serializable data holding an event string plus top, left, width and height values.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class Button
    {
        public string Event { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
