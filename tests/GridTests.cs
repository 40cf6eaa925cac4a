/*
 * Checks ExcelGridView end to end: NPOI workbooks are written to temporary files and loaded
 * through SheetName and FileName, and the resulting CellInfoList, RangeInfoList and MergeCells are
 * compared with the styles set. Other tests fill the lists by hand, call ReflectLayout, then read
 * pixels from an off-screen rendering or drive TestGrid's simulated input to check sizes,
 * selection and the active cell. Points come from TestGrid.At, which adds 38 and 24 for the row
 * numbers and header, 71 and 24 per default cell, and 10 to land inside, so At(2, 4) is (190,
 * 130). Parallel test runs are off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;
using BorderStyle = NPOI.SS.UserModel.BorderStyle;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalvoRia.ExcelGridView.Tests
{
    /// <summary>
    /// Raises the control's own mouse and key events as a user would.
    /// </summary>
    public class TestGrid : ExcelGridView
    {
        /// <summary>
        /// Each helper calls the protected handler directly, so input reaches a grid that was never
        /// shown; Drag reports zero clicks, and Wheel always points at (100, 100) with the given
        /// delta.
        /// </summary>
        public void Down(Point point) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0)); }
        public void Drag(Point point) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, point.X, point.Y, 0)); }
        public void Up(Point point) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0)); }
        public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 100, 100, delta)); }
        public void Key(Keys key) { OnPreviewKeyDown(new PreviewKeyDownEventArgs(key)); }

        /// <summary>
        /// A point inside a cell while the grid has its default sizes and is not scrolled.
        /// </summary>
        public static Point At(int column, int row) { return new Point(38 + 71 * column + 10, 24 + 24 * row + 10); }
    }

    public class GridTests
    {
        /// <summary>
        /// Writes the book to a new temporary file with a unique name, then sets SheetName before
        /// FileName; the tests read the lists right after this returns, so assigning FileName is
        /// expected to load the named sheet at once.
        /// </summary>
        static TestGrid Load(IWorkbook book, bool xls, string sheetName)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + (xls ? ".XLS" : ".xlsx"));
            using (FileStream stream = File.Create(path))
                book.Write(stream, false);
            TestGrid grid = new TestGrid();
            grid.SheetName = sheetName;
            grid.FileName = path;
            return grid;
        }

        /// <summary>
        /// DrawToBitmap renders the control into a bitmap of its own size without reading the
        /// screen, so exact pixel checks work on a grid that is not shown.
        /// </summary>
        static Bitmap Snapshot(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        /// <summary>
        /// Red, green and blue bytes in that order, the form the .xlsx colours below are built
        /// from.
        /// </summary>
        static byte[] Rgb(Color color) { return new byte[] { color.R, color.G, color.B }; }

        /// <summary>
        /// Runs once with .xls, where colours are palette indexes, and once with .xlsx, where they
        /// are RGB values; both must come out as the same Color.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ShowsTheNamedSheetOfABook(bool xls)
        {
            IWorkbook book = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            // A first sheet holding "first" shows that the grid picks the sheet by name rather
            // than taking the first one.
            book.CreateSheet("First").CreateRow(0).CreateCell(0).SetCellValue("first");
            ISheet sheet = book.CreateSheet("Data");
            // NPOI column widths are in 1/256 of a character, so column A becomes 30 characters
            // wide.
            sheet.SetColumnWidth(0, 30 * 256);
            // CellRangeAddress takes first row, last row, first column, last column, so this
            // merges C3:D4.
            sheet.AddMergedRegion(new CellRangeAddress(2, 3, 2, 3));
            IFont font = book.CreateFont();
            font.FontHeightInPoints = 14;
            font.IsBold = true;
            font.IsItalic = true;
            ICellStyle textStyle = book.CreateCellStyle();
            textStyle.SetFont(font);
            textStyle.Alignment = HorizontalAlignment.Center;
            textStyle.VerticalAlignment = VerticalAlignment.Top;
            ICellStyle fillStyle = book.CreateCellStyle();
            fillStyle.FillPattern = FillPattern.SolidForeground;
            fillStyle.BorderBottom = BorderStyle.Thick;
            fillStyle.BorderDiagonal = BorderDiagonal.Backward;
            fillStyle.BorderDiagonalLineStyle = BorderStyle.Thin;
            ICellStyle patternStyle = book.CreateCellStyle();
            patternStyle.FillPattern = FillPattern.FineDots;
            if (xls)
            {
                font.Color = IndexedColors.Blue.Index;
                fillStyle.FillForegroundColor = IndexedColors.Red.Index;
                fillStyle.BottomBorderColor = IndexedColors.Blue.Index;
            }
            else
            {
                ((XSSFFont)font).SetColor(new XSSFColor(Rgb(Color.Blue)));
                ((XSSFCellStyle)fillStyle).SetFillForegroundColor(new XSSFColor(Rgb(Color.Red)));
                ((XSSFCellStyle)fillStyle).SetBottomBorderColor(new XSSFColor(Rgb(Color.Blue)));
            }
            IRow row = sheet.CreateRow(0);
            row.HeightInPoints = 40;
            row.CreateCell(0).SetCellValue("Hello");
            row.GetCell(0).CellStyle = textStyle;
            row.CreateCell(1).SetCellValue(12.5);
            row = sheet.CreateRow(1);
            row.CreateCell(0).CellStyle = fillStyle;
            row.CreateCell(1).CellStyle = patternStyle;
            sheet.CreateRow(2).CreateCell(2).SetCellValue("M");

            TestGrid grid = Load(book, xls, "Data");

            Assert.Equal("Data", grid.SheetName);
            Assert.DoesNotContain(grid.CellInfoList, x => x.Text == "first");
            CellInfo hello = grid.CellInfoList.Find(x => x.Text == "Hello");
            Assert.Equal(new Point(0, 0), new Point(hello.Column, hello.Row));
            Assert.Equal(14, hello.Font.Size);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, hello.Font.Style);
            Assert.Equal(Color.Blue.ToArgb(), ((SolidBrush)hello.TextBrush).Color.ToArgb());
            Assert.Equal(HAlign.Center, hello.Halign);
            Assert.Equal(VAlign.Top, hello.Valign);
            // General alignment puts numbers on the right.
            Assert.Equal(HAlign.Right, grid.CellInfoList.Find(x => x.Text == "12.5").Halign);

            RangeInfo filled = grid.RangeInfoList.Find(x => x.Column == 0 && x.Row == 1);
            // A solid fill is expected as a SolidBrush of the fore colour, red here.
            Assert.Equal(Color.Red.ToArgb(), ((SolidBrush)filled.BackBrush).Color.ToArgb());
            Assert.Equal(LineStyle.Continuous, filled.BottomBorder.LineStyle);
            Assert.Equal(BorderWeight.Thick, filled.BottomBorder.BorderWeight);
            Assert.Equal(Color.Blue.ToArgb(), filled.BottomBorder.BorderColor.ToArgb());
            // The backward diagonal set on this style is expected as DownBorder, with no UpBorder.
            Assert.NotNull(filled.DownBorder);
            Assert.Null(filled.UpBorder);
            // A FineDots pattern is expected as a TextureBrush rather than a SolidBrush.
            Assert.IsType<TextureBrush>(grid.RangeInfoList.Find(x => x.Column == 1 && x.Row == 1).BackBrush);

            // MergeCells holds first column, first row, last column and last row, so C3:D4 is (2,
            // 2, 3, 3), while the merged CellInfo gives its size in cells, 2 by 2.
            Assert.Equal(new[] { new Rectangle(2, 2, 3, 3) }, grid.MergeCells);
            CellInfo merged = grid.CellInfoList.Find(x => x.Text == "M");
            Assert.Equal(new Rectangle(2, 2, 2, 2), new Rectangle(merged.Column, merged.Row, merged.Width, merged.Height));

            // Column A is wider and row 1 higher than the default 71 by 24 pixels.
            grid.Down(new Point(38 + 150, 24 + 40));
            // With default sizes x 150 and y 40 would fall in C2, as columns would start at 0, 71,
            // 142 and rows at 0, 24, 48; getting A1 shows the sheet's own sizes were used.
            Assert.Equal(new Point(0, 0), grid.ActiveCellPoint);
        }

        [Fact]
        public void LoadingDrawsASharedBorderOnceAndSkipsHiddenCells()
        {
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            ICellStyle right = book.CreateCellStyle();
            right.BorderRight = BorderStyle.Thin;
            ICellStyle left = book.CreateCellStyle();
            left.BorderLeft = BorderStyle.Thin;
            IRow row = sheet.CreateRow(0);
            row.CreateCell(0).CellStyle = right;
            row.CreateCell(1).CellStyle = left;
            row.CreateCell(2).CellStyle = left;
            // E1 and A2 hold the only text in the sheet, so an empty CellInfoList shows that both
            // the hidden column and the zero-height row were skipped.
            row.CreateCell(4).SetCellValue("hidden column");
            sheet.SetColumnHidden(4, true);
            row = sheet.CreateRow(1);
            row.ZeroHeight = true;
            row.CreateCell(0).SetCellValue("hidden row");

            TestGrid grid = Load(book, false, "");

            // B1 repeats A1's right border; C1 follows B1, which has none.
            Assert.Null(grid.RangeInfoList.Find(x => x.Column == 1).LeftBorder);
            Assert.NotNull(grid.RangeInfoList.Find(x => x.Column == 2).LeftBorder);
            Assert.Empty(grid.CellInfoList);
            Assert.DoesNotContain(grid.RangeInfoList, x => x.Column == 4 || x.Row == 1);
        }

        [Fact]
        public void ClearingEmptiesTheGrid()
        {
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("a");
            sheet.AddMergedRegion(new CellRangeAddress(0, 1, 0, 1));
            TestGrid grid = Load(book, false, "");
            Assert.NotEmpty(grid.CellInfoList);

            // Assigning an empty file name is expected to drop everything the earlier load
            // produced, MergeCells included.
            grid.FileName = "";

            Assert.Empty(grid.CellInfoList);
            Assert.Empty(grid.RangeInfoList);
            Assert.Null(grid.MergeCells);

            // Filling the lists by hand and selecting a cell shows that InitExcelGridView also
            // clears content and selection that did not come from a file.
            grid.CellInfoList.Add(new CellInfo(0, 0, 1, 1, "b", null, Color.Black, null));
            grid.RangeInfoList.Add(new RangeInfo(0, 0, 1, 1, Brushes.Red, null, null, null, null, null, null, null, null));
            grid.ReflectLayout();
            grid.ActiveCellPoint = new Point(0, 0);
            grid.InitExcelGridView();

            Assert.Empty(grid.CellInfoList);
            Assert.Empty(grid.RangeInfoList);
            Assert.Equal(Rectangle.Empty, grid.SelectedCellRegion);
        }

        [Fact]
        public void PaintsCellsAndRangesThatACallerBuilds()
        {
            TestGrid grid = new TestGrid();
            // Only column B gets its own width; every other column keeps the default 71 pixels.
            grid.SetColumnWidthInfo(1, 120);
            // A border without a line style has no pen, and drawing goes on past it.
            Border none = new Border(LineStyle.LineStyleNone, BorderWeight.Thin, Color.Black);
            grid.RangeInfoList.Add(new RangeInfo(1, 1, 1, 2, new SolidBrush(Color.Red),
                new Border(LineStyle.Continuous, BorderWeight.Thick, Color.Blue), none, none, none, none, none, none, none));
            // The text cell sits in column B, row 5, which spans y 120 to 144, the box searched
            // below.
            grid.CellInfoList.Add(new CellInfo(1, 4, 1, 1, "Xy", null, Color.Green, null));
            grid.ReflectLayout();

            Bitmap bitmap = Snapshot(grid);

            // Column B runs from x 109 to 229 and rows 2 to 3 from y 48 to 96.
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(200, 70).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(109, 70).ToArgb());
            // Text is anti-aliased, so the check looks for any pixel where green clearly exceeds
            // red rather than one exact colour.
            bool green = false;
            for (int x = 109; x < 229; x++)
                for (int y = 120; y < 144; y++)
                    green |= bitmap.GetPixel(x, y).G > bitmap.GetPixel(x, y).R + 50;
            Assert.True(green);
            // x 109 is the line between columns A and B and y 200 lies in row 8, below the range,
            // so this pixel is expected in the grid line colour.
            Assert.Equal(Color.FromArgb(212, 212, 212).ToArgb(), bitmap.GetPixel(109, 200).ToArgb());

            grid.DrawGrid = false;
            // Column B goes back to 71 pixels, so it ends at x 180 and x 200 falls in column C,
            // outside the red range.
            grid.ClearColumnWidthInfo(71);
            grid.ReflectLayout();
            bitmap = Snapshot(grid);

            // With DrawGrid off, the same column-boundary pixel is plain background.
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(109, 200).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(200, 70).ToArgb());
        }

        [Fact]
        public void SizesSetInAnyOrderAreLaidOutWithTheDefaultsBetween()
        {
            TestGrid grid = new TestGrid();
            // Widths are set out of order and column 1 twice; the later 150 replaces 100, which
            // the start of column 2 at 221, 71 plus 150, shows.
            grid.SetColumnWidthInfo(3, 20);
            grid.SetColumnWidthInfo(1, 100);
            grid.SetColumnWidthInfo(1, 150);
            grid.SetRowHeightInfo(0, 50);
            grid.ReflectLayout();

            // Columns start at 0, 71, 221, 292 and 312; rows at 0, 50 and 74.
            grid.Down(new Point(38 + 215, 24 + 45));
            // x 215 lies between 71 and 221 and y 45 is under 50, so the press lands in B1.
            Assert.Equal(new Point(1, 0), grid.ActiveCellPoint);
            // x 300 lies in column 3, 292 to 312, and y 60 in row 1, 50 to 74.
            grid.Down(new Point(38 + 300, 24 + 60));
            Assert.Equal(new Point(3, 1), grid.ActiveCellPoint);
            // Past the last set width column 4 starts at 312 with the default width, and y 80 is
            // past 74, in row 2.
            grid.Down(new Point(38 + 315, 24 + 80));
            Assert.Equal(new Point(4, 2), grid.ActiveCellPoint);
        }

        [Fact]
        public void SelectsFromCode()
        {
            ExcelGridView grid = new ExcelGridView();
            // The text cell covers C1:D1 and the empty one B2:C3; a cell's area is given as
            // column, row, width, height, the same form SelectedCellRegion reports.
            grid.CellInfoList.Add(new CellInfo(2, 0, 2, 1, "wide", null, Color.Black, null));
            grid.CellInfoList.Add(new CellInfo(1, 1, 2, 2, null));
            grid.ReflectLayout();
            List<string> events = new List<string>();
            grid.ActiveCellChanged += (sender, e) => events.Add("active " + grid.ActiveCellPoint);
            grid.SelectionChanged += (sender, e) => events.Add("selection");

            // D1 lies inside the wide cell: the active point stays D1, but ActiveCellInfo and the
            // selection are those of the whole C1:D1 cell.
            grid.ActiveCellPoint = new Point(3, 0);

            Assert.Equal(new Point(3, 0), grid.ActiveCellPoint);
            Assert.Equal("wide", grid.ActiveCellInfo.Text);
            Assert.Equal(new Rectangle(2, 0, 2, 1), grid.SelectedCellRegion);

            // Taking in B2:C3 makes the range touch C1:D1, which is taken in on the next pass.
            grid.SelectedCellRegion = new Rectangle(0, 0, 2, 2);

            // A1:B2 overlaps B2:C3 and grows to A1:C3, which shares column C with C1:D1 and so
            // grows again to A1:D3.
            Assert.Equal(new Rectangle(0, 0, 4, 3), grid.SelectedCellRegion);
            Assert.Equal(new Point(0, 0), grid.ActiveCellPoint);
            // Each assignment is expected to raise ActiveCellChanged before SelectionChanged.
            Assert.Equal(new[] { "active {X=3,Y=0}", "selection", "active {X=0,Y=0}", "selection" }, events);
        }

        [Fact]
        public void SelectsWithTheMouseAndTheArrowKeys()
        {
            TestGrid grid = new TestGrid();
            // A two by two block covering C2:D3, with no text.
            grid.CellInfoList.Add(new CellInfo(2, 1, 2, 2, null));
            grid.ReflectLayout();

            grid.Down(TestGrid.At(0, 0));
            grid.Drag(TestGrid.At(2, 4));
            grid.Up(TestGrid.At(2, 4));
            // A drag after the button is released is expected to change nothing.
            grid.Drag(TestGrid.At(5, 5));

            Assert.Equal(new Point(0, 0), grid.ActiveCellPoint);
            // Dragging A1 to C5 gives three columns by five rows, and taking in C2:D3 widens it to
            // four columns.
            Assert.Equal(new Rectangle(0, 0, 4, 5), grid.SelectedCellRegion);

            // A press on the row numbers selects nothing.
            grid.Down(new Point(10, 100));
            Assert.Equal(new Point(0, 0), grid.ActiveCellPoint);

            // D3 lies in the block, so the active cell becomes the block's top-left corner, C2.
            grid.Down(TestGrid.At(3, 2));
            Assert.Equal(new Point(2, 1), grid.ActiveCellPoint);
            // Moving right from the block steps over its two columns to E2.
            grid.Key(Keys.Right);
            Assert.Equal(new Point(4, 1), grid.ActiveCellPoint);
            grid.Key(Keys.Left);
            Assert.Equal(new Point(2, 1), grid.ActiveCellPoint);
            // Down likewise steps over the block's two rows, to C4.
            grid.Key(Keys.Down);
            Assert.Equal(new Point(2, 3), grid.ActiveCellPoint);
            grid.Key(Keys.Up);
            Assert.Equal(new Point(2, 1), grid.ActiveCellPoint);
            // The second Up stops at row 0, so the active cell stays C1 and the selection shrinks
            // to that one cell.
            grid.Key(Keys.Up);
            grid.Key(Keys.Up);
            Assert.Equal(new Point(2, 0), grid.ActiveCellPoint);
            Assert.Equal(new Rectangle(2, 0, 1, 1), grid.SelectedCellRegion);
        }
    }
}
