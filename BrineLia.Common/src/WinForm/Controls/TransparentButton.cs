using System.Drawing;
using System.Windows.Forms;

namespace BrineLia.Common.WinForm.Controls
{
    /// <summary>
    /// A clickable area with no look of its own, laid over a button that is painted in the image
    /// beneath it.
    /// </summary>
    public class TransparentButton : Button
    {
        public TransparentButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            FlatAppearance.MouseOverBackColor = Color.Transparent;
            BackColor = Color.Transparent;
            TabStop = false;
        }
    }
}
