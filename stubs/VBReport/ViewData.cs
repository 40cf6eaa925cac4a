// Stand-in for the VBReport library: the data of one sheet as Document.SetViewData reads it.
using System.Collections.Generic;
using System.Drawing;

namespace VBReport
{
    public class ViewData
    {
        public string sheetName;
        /// <summary>Pixel sizes of the columns and rows up to the last used one; hidden ones are 0.</summary>
        public int[] cellWidth;
        public int[] cellHeight;
        /// <summary>Rectangle(firstColumn, firstRow, lastColumn, lastRow), by row then column; null without merges.</summary>
        public List<Rectangle> mergeRectArray;
        public List<CellData> cellData = new List<CellData>();
        public List<CellAttrInfo> attrInfo = new List<CellAttrInfo>();
        public Dictionary<int, FontInfo> fontInfo = new Dictionary<int, FontInfo>();
    }

    public class PageData
    {
    }

    public class CellData
    {
        /// <summary>Rectangle(column, row, lastColumn, lastRow).</summary>
        public Rectangle start;
        /// <summary>Where the cell's record starts in the Document's stream.</summary>
        public long pos = -1;
        /// <summary>0 no value, 1 text, 2 number, date, boolean or error.</summary>
        public int type;
    }

    /// <summary>
    /// One cell style; colours are .xls palette indexes or 0x00BBGGRR for .xlsx.
    /// </summary>
    public class CellAttrInfo
    {
        public int fls;
        public int icvFore;
        public int icvBack;
        public short dgTop;
        public short dgBottom;
        public short dgLeft;
        public short dgRight;
        public short dgDiag;
        public int icvTop;
        public int icvBottom;
        public int icvLeft;
        public int icvRight;
        public int icvDiag;
        public int grbitDiag;
        public int ifnt;
        public int alc;
        public int alcV;
    }

    public class FontInfo
    {
        public string fontName;
        public float fontPoint;
        /// <summary>0x01 bold, 0x02 italic, 0x04 strikeout.</summary>
        public int fontStyle;
        public int fontColor;
    }

    public class TextInfo
    {
        public string text;
    }
}
