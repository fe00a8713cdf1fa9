// An image as an OLE picture (IPictureDisp) held in managed code, for the ribbon and the command
// bars where AxHost.GetIPictureDispFromPicture cannot make one: Mono has no COM/ActiveX support
// and throws NotImplementedException.
using System;
using System.Drawing;
using stdole;

namespace EROLAddin.Gui
{
    sealed class PictureDisp : IPictureDisp
    {
        public readonly Image Image;

        public PictureDisp(Image image) { Image = image; }

        public int Handle { get { return 0; } }
        public int hPal { get; set; }
        public short Type { get { return 1; } } // PICTYPE_BITMAP
        public int Width { get { return Image.Width * 2540 / 96; } } // HIMETRIC
        public int Height { get { return Image.Height * 2540 / 96; } }

        public void Render(int hdc, int x, int y, int cx, int cy, int xSrc, int ySrc, int cxSrc, int cySrc, IntPtr prcWBounds)
        {
            using (Graphics g = Graphics.FromHdc(new IntPtr(hdc)))
                g.DrawImage(Image, x, y, cx, cy);
        }
    }
}
