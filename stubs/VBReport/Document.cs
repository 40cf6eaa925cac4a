// Stand-in for the VBReport library: turns the current sheet of an open book into ViewData and a
// stream of cell records (style index, text length, then the count of texts and the texts).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace VBReport
{
    public enum StreamMode { Memory }

    public class Document
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        private readonly BinaryReader reader;
        private CoreComponent core;
        internal int DpiX = 96;
        internal int DpiY = 96;

        public ExcelFileType ExcelFileType { get; set; }
        public List<ViewData> ViewData { get; } = new List<ViewData>();

        public Document(string name, StreamMode mode)
        {
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Reads the core's current sheet into one ViewData and returns how many were made.
        /// </summary>
        public int SetViewData(CoreComponent core)
        {
            this.core = core;
            IWorkbook book = core.Book;
            ISheet sheet = book.GetSheetAt(core.SheetNo);
            ViewData data = new ViewData();
            data.sheetName = sheet.SheetName;
            for (int i = 0; i < book.NumCellStyles; i++)
            {
                ICellStyle style = book.GetCellStyleAt(i);
                data.attrInfo.Add(GetAttrInfo(style));
                data.fontInfo[style.FontIndex] = GetFontInfo(style.GetFont(book));
            }

            int lastColumn = -1;
            int lastRow = sheet.LastRowNum;
            if (sheet.NumMergedRegions > 0)
            {
                data.mergeRectArray = new List<Rectangle>();
                foreach (CellRangeAddress range in sheet.MergedRegions)
                {
                    data.mergeRectArray.Add(new Rectangle(range.FirstColumn, range.FirstRow, range.LastColumn, range.LastRow));
                    lastColumn = Math.Max(lastColumn, range.LastColumn);
                    lastRow = Math.Max(lastRow, range.LastRow);
                }
                data.mergeRectArray.Sort((a, b) => a.Y != b.Y ? a.Y - b.Y : a.X - b.X);
            }

            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            foreach (IRow row in sheet)
            {
                foreach (ICell cell in row)
                {
                    CellData cellData = new CellData();
                    cellData.start = new Rectangle(cell.ColumnIndex, cell.RowIndex, cell.ColumnIndex, cell.RowIndex);
                    if (data.mergeRectArray != null)
                    {
                        int merge = data.mergeRectArray.FindIndex(x => x.X == cell.ColumnIndex && x.Y == cell.RowIndex);
                        if (merge >= 0)
                            cellData.start = data.mergeRectArray[merge];
                    }
                    CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                    cellData.type = type == CellType.Blank ? 0 : type == CellType.String ? 1 : 2;
                    cellData.pos = stream.Position;
                    string text = formatter.FormatCellValue(cell, evaluator);
                    writer.Write((int)cell.CellStyle.Index);
                    writer.Write(text.Length);
                    if (text.Length > 0)
                    {
                        writer.Write(1);
                        writer.Write(text);
                    }
                    data.cellData.Add(cellData);
                }
                lastColumn = Math.Max(lastColumn, row.LastCellNum - 1);
            }
            data.cellWidth = new int[lastColumn + 1];
            for (int column = 0; column <= lastColumn; column++)
                data.cellWidth[column] = sheet.IsColumnHidden(column) ? 0 : (int)Math.Round(sheet.GetColumnWidthInPixels(column) * DpiX / 96);
            data.cellHeight = new int[lastRow + 1];
            for (int rowIndex = 0; rowIndex <= lastRow; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                float points = row == null ? sheet.DefaultRowHeightInPoints : row.HeightInPoints;
                data.cellHeight[rowIndex] = row != null && row.ZeroHeight ? 0 : (int)Math.Round(points * DpiY / 72);
            }
            ViewData.Add(data);
            return ViewData.Count;
        }

        /// <summary>
        /// Ends writing; the records stay readable.
        /// </summary>
        public void Close()
        {
            writer.Flush();
        }

        public void Seek(long offset, SeekOrigin origin)
        {
            stream.Seek(offset, origin);
        }

        public void Read(ref int value)
        {
            value = reader.ReadInt32();
        }

        public int GetTextInfoCount()
        {
            return reader.ReadInt32();
        }

        public void ReadTextInfo(TextInfo[] textInfo)
        {
            foreach (TextInfo info in textInfo)
                info.text = reader.ReadString();
        }

        /// <summary>
        /// The colour of an .xls palette index; automatic colours are black.
        /// </summary>
        public Color GetPalette(int index)
        {
            HSSFColor color = ((HSSFWorkbook)core.Book).GetCustomPalette().GetColor((short)index);
            if (color == null)
                return Color.Black;
            byte[] rgb = color.GetTriplet();
            return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        internal Color ToColor(int value)
        {
            if (ExcelFileType == ExcelFileType.Xls)
                return GetPalette(value);
            return Color.FromArgb(value & 0xff, (value >> 8) & 0xff, (value >> 16) & 0xff);
        }

        private CellAttrInfo GetAttrInfo(ICellStyle style)
        {
            XSSFCellStyle xssfStyle = style as XSSFCellStyle;
            CellAttrInfo info = new CellAttrInfo();
            info.fls = (int)style.FillPattern;
            info.icvFore = xssfStyle == null ? style.FillForegroundColor : ToBgr(xssfStyle.FillForegroundXSSFColor);
            // A solid fill shows the fore colour, and the grid paints icvBack for it.
            info.icvBack = info.fls == 1 ? info.icvFore
                : xssfStyle == null ? style.FillBackgroundColor : ToBgr(xssfStyle.FillBackgroundXSSFColor);
            info.dgTop = (short)style.BorderTop;
            info.dgBottom = (short)style.BorderBottom;
            info.dgLeft = (short)style.BorderLeft;
            info.dgRight = (short)style.BorderRight;
            info.dgDiag = (short)style.BorderDiagonalLineStyle;
            info.icvTop = xssfStyle == null ? style.TopBorderColor : ToBgr(xssfStyle.TopBorderXSSFColor);
            info.icvBottom = xssfStyle == null ? style.BottomBorderColor : ToBgr(xssfStyle.BottomBorderXSSFColor);
            info.icvLeft = xssfStyle == null ? style.LeftBorderColor : ToBgr(xssfStyle.LeftBorderXSSFColor);
            info.icvRight = xssfStyle == null ? style.RightBorderColor : ToBgr(xssfStyle.RightBorderXSSFColor);
            info.icvDiag = xssfStyle == null ? style.BorderDiagonalColor : ToBgr(xssfStyle.DiagonalBorderXSSFColor);
            info.grbitDiag = (int)style.BorderDiagonal;
            info.ifnt = style.FontIndex;
            info.alc = (int)style.Alignment;
            info.alcV = (int)style.VerticalAlignment;
            return info;
        }

        private FontInfo GetFontInfo(IFont font)
        {
            FontInfo info = new FontInfo();
            info.fontName = font.FontName;
            info.fontPoint = (float)font.FontHeightInPoints;
            info.fontStyle = (font.IsBold ? 0x01 : 0) | (font.IsItalic ? 0x02 : 0) | (font.IsStrikeout ? 0x04 : 0);
            XSSFFont xssfFont = font as XSSFFont;
            info.fontColor = xssfFont == null ? font.Color : ToBgr(xssfFont.GetXSSFColor());
            return info;
        }

        private static int ToBgr(XSSFColor color)
        {
            byte[] rgb = color == null || color.IsAuto ? null : color.GetRgbWithTint() ?? color.RGB;
            return rgb == null ? 0 : rgb[0] | rgb[1] << 8 | rgb[2] << 16;
        }
    }
}
