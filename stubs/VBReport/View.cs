// Stand-in for the VBReport library's view: no drawing objects are made, and every fill
// pattern is drawn as one dot pattern.
using System.Collections.Generic;
using System.Drawing;

namespace VBReport
{
    public class View
    {
        private int dpiX = 96;
        private int dpiY = 96;
        private Document document;

        public Document Document
        {
            get { return document; }
            set
            {
                document = value;
                document.DpiX = dpiX;
                document.DpiY = dpiY;
            }
        }

        public void SetDpi(int dpiX, int dpiY)
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        public void MakeItem(ViewData viewData, int index, ref List<PageData> pageList)
        {
            pageList = new List<PageData>();
        }

        /// <summary>
        /// The back colour with dots of the fore colour on every other pixel.
        /// </summary>
        public Bitmap GetPattern(int fls, int icvFore, int icvBack)
        {
            Color fore = document.ToColor(icvFore);
            Color back = document.ToColor(icvBack);
            Bitmap bitmap = new Bitmap(4, 4);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    bitmap.SetPixel(x, y, (x + y) % 2 == 0 ? fore : back);
            return bitmap;
        }
    }
}
