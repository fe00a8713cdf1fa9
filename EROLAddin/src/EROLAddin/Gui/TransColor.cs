/*
 * Wraps a Color with its channels widened to short, so the Empty instance can hold -1 in each;
 * FromColor returns that shared Empty for Color.Empty, and the implicit cast yields the wrapped
 * Color.
 */
using System.Drawing;

namespace EROLAddin.Gui
{
    class TransColor
    {
        public readonly short R;
        public readonly short G;
        public readonly short B;
        public readonly Color color;

        private TransColor(Color color)
        {
            this.color = color;
            R = color.R;
            G = color.G;
            B = color.B;
        }
        private TransColor() {
            color = System.Drawing.Color.Empty;
            // -1 lies outside 0–255, so no real color matches it.
            R = B = G = -1;
        }
        public static TransColor FromColor(Color color) { return color == Color.Empty ? Empty : new TransColor(color); }
        public static implicit operator Color(TransColor transColor) { return transColor.color; }

        public static readonly TransColor Empty = new TransColor();
        public static readonly TransColor FromResource = new TransColor(FendeLio.Res.Instance.BitmapTransparentColor);
    }
}
