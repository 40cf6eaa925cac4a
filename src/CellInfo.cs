/*
 * Holds what is needed to place and draw one cell's text: its column and row, a width and height,
 * the text with its font and brush, horizontal and vertical alignment, wrapping, and a free tag
 * object. The constructors differ only in how many of these they fill, and anything left out keeps
 * the field defaults.
 */
using System.Drawing;

namespace JalvoRia.ExcelGridView
{
    public class CellInfo
    {
        private int column;
        private int row;
        /// <summary>
        /// Width and Height start at 1, but no constructor or setter checks them, so zero or
        /// negative values pass through as given.
        /// </summary>
        private int width = 1;
        private int height = 1;
        /// <summary>
        /// Starts empty rather than null, so a cell built without text still has a usable string.
        /// </summary>
        private string text = "";
        private Font font;
        /// <summary>
        /// Only the constructors that take a color create this brush, as a new SolidBrush for each
        /// cell. The other constructors leave it null unless TextBrush is set.
        /// </summary>
        private Brush textBrush;
        private HAlign halign = HAlign.Left;
        private VAlign valign = VAlign.Center;
        private bool wrapText;
        private object tag;

        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; }
        }

        public Brush TextBrush
        {
            get { return textBrush; }
            set { textBrush = value; }
        }

        public HAlign Halign
        {
            get { return halign; }
            set { halign = value; }
        }

        public VAlign Valign
        {
            get { return valign; }
            set { valign = value; }
        }

        public bool WrapText
        {
            get { return wrapText; }
            set { wrapText = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public CellInfo()
        {
        }

        public CellInfo(int column,int row,int width,int height,string text,Font font,Color textColor, HAlign halign, VAlign valign, bool wrapText, object tag)
        {
            Column = column;
            Row = row;
            Width = width;
            Height = height;
            Text = text;
            this.font = font;
            this.textBrush = new SolidBrush(textColor);
            this.halign = halign;
            this.valign = valign;
            this.wrapText = wrapText;
            this.tag = tag;
        }

        /// <summary>
        /// Leaves alignment at Left and Center and wrapping off, which are the field defaults.
        /// </summary>
        public CellInfo(int column, int row, int width, int height, string text, Font font, Color textColor, object tag)
        {
            Column = column;
            Row = row;
            Width = width;
            Height = height;
            Text = text;
            this.font = font;
            this.textBrush = new SolidBrush(textColor);
            this.tag = tag;
        }

        /// <summary>
        /// Sets position, size and tag only. Text stays empty, and Font and TextBrush stay null.
        /// </summary>
        public CellInfo(int column, int row, int width, int height, object tag)
        {
            Column = column;
            Row = row;
            Width = width;
            Height = height;
            this.tag = tag;
        }


    }
}
