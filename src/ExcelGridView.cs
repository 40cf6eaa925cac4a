/*
 * Shows a spreadsheet-style grid as a Windows Forms control: a corner box, column letters along
 * the top, row numbers on the left, and a data area that paints cell fills, borders, merged
 * blocks, text and a selection frame, with its own scrollbars and mouse and arrow-key selection.
 * Content lives in CellInfoList (text and merge spans) and RangeInfoList (fills and borders), plus
 * sparse column-width and row-height tables. ReflectLayout must run after any of these change: it
 * rebuilds the dense pixel-position tables and the used range, clears the selection, lays out the
 * regions and repaints. Setting FileName reads one sheet of a workbook through the VBReport
 * library, fills the same lists and ends with ReflectLayout. Painting, hit-testing and scrolling
 * share topLeftCell, the region rectangles and the position lookups GetColumnPosition and
 * GetRowPosition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace JalvoRia.ExcelGridView
{
    /// <summary>
    /// Cells are addressed by zero-based column (X) and row (Y). A cell's screen pixel is its sheet
    /// pixel position from GetColumnPosition/GetRowPosition, minus the position of topLeftCell,
    /// plus the header size (leftWidth, headerHeight). ToolboxItem(false) keeps the control out of
    /// the designer toolbox.
    /// </summary>
    [ToolboxItem(false)]
    public class ExcelGridView : UserControl
    {

        //****************** Top			 = 0 row
        //Row No	Row1-01|Row1-02|Row1-03	Row = 1 row "Row No", without column A, B, C
        //Row No	Row2-01|Row2-02|Row2-03	Row = 2 row "Row No", without column A, B, C
        //Row No	Row3-01|Row3-02|Row3-03	Row = 3 row "Row No", without column A, B, C
        //Row No	Row4-01|Row4-02|Row4-03	Row = 4 row "Row No", without column A, B, C
        //---------------- Left 	         = 0 column
        //	Column No| A | B |	 C	 Column = Excel Column No
        public ExcelGridView()
        {
            // Creates the two scrollbars and hooks the paint, mouse, size and key handlers.
            // RecalcLayout later moves and sizes the scrollbars, so they must exist before the
            // first client-size change.
            InitializeComponent();
            // Double buffering, user painting and painting only during WM_PAINT stop flicker.
            // AdvGrid_Paint fills every region it draws and does not rely on a separately erased
            // background.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // The wheel handler is hooked here because InitializeComponent does not hook it.
            MouseWheel += AdvGrid_MouseWheel;
        }

        //region : PUBLIC properties ************************
        public List<CellInfo> CellInfoList
        {
            // Returns the live list, not a copy. Painting reads it directly, but usedRange, scroll
            // ranges and selection only catch up after ReflectLayout.
            get { return cellInfoList; }
        }

        /// <summary>
        /// Also the live list. Each RangeInfo gives a block's fill and border pens, and drawData
        /// reads it on every paint.
        /// </summary>
        public List<RangeInfo> RangeInfoList
        {
            get { return rangeInfoList; }
        }

        public bool DrawGrid
        {
            // Turning the light grid lines on or off changes every data cell, so the setter
            // repaints the whole control.
            get { return drawGrid; }
            set
            {
                drawGrid = value;
                Invalidate();
            }
        }

        public CellInfo ActiveCellInfo
        {
            // Uses GetCellInfo, so it returns the CellInfo whose span covers the active cell, or a
            // new 1x1 CellInfo with null text when none does. With no selection this is a
            // placeholder at (-1,-1).
            get { return GetCellInfo(selectStartCell); }
        }

        public Point ActiveCellPoint
        {
            set
            {
                // Sets both the anchor and the moving end to the same cell. Both events fire
                // before SetSelectRange, so a handler that reads SelectedCellRegion still sees the
                // previous range. The point is not snapped to a merged block's top-left cell here;
                // only the range is widened.
                selectStartCell = value;
                if (ActiveCellChanged != null)
                    ActiveCellChanged(this, EventArgs.Empty);
                selectEndCell = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                EnsureVisible(selectEndCell);
                SetSelectRange();
            }
            get { return selectStartCell; }
        }

        public Rectangle SelectedCellRegion
        {
            set
            {
                // The rectangle's Location becomes the active cell, and its last covered cell
                // becomes the moving end. Rectangle(2,3,2,1) gives start (2,3) and end (3,3). The
                // getter returns selectRange after SetSelectRange has widened it over merged
                // cells, so it can be larger than the value set.
                selectStartCell = value.Location;
                if (ActiveCellChanged != null)
                    ActiveCellChanged(this, EventArgs.Empty);
                selectEndCell = new Point(value.Right - 1, value.Bottom - 1);
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                EnsureVisible(selectEndCell);
                SetSelectRange();
            }
            get { return selectRange; }
        }

        //region : PUBLIC EVENT ************************
        public event EventHandler ActiveCellChanged;
        /// <summary>
        /// Both events are raised with EventArgs.Empty: ActiveCellChanged when the anchor cell
        /// changes, SelectionChanged whenever the moving end is set, even to the same cell.
        /// </summary>
        public event EventHandler SelectionChanged;

        //region : PRIVATE Member ***********************
        //FONT
        private Font columnNumberFont = new Font("Arial", 11);
        /// <summary>
        /// Row numbers use this font, and cell text uses defaultFont whenever a CellInfo has no
        /// Font. Workbook cells with font index 0 end up with defaultFont.
        /// </summary>
        private Font rowNumberFont = new Font("Arial", 11);
        private Font defaultFont = new Font("Arial", 11);
        //BRUSH
        private Brush numberBackBrush = new SolidBrush(Color.FromArgb(230, 230, 230));
        private Brush defaultBackBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
        private Brush spaceBrush = new SolidBrush(Color.FromArgb(230, 230, 230));
        private Brush triangleBrush = new SolidBrush(Color.FromArgb(180, 180, 180));
        private Brush numberTextBrush = new SolidBrush(Color.FromArgb(0, 0, 0));
        private Brush defaultTextBrush = new SolidBrush(Color.FromArgb(0, 0, 0));
        /// <summary>
        /// An alpha of 128 lets cell text and fills show through the selection shading.
        /// </summary>
        private Brush selectRectBrush = new SolidBrush(Color.FromArgb(128, 198, 198, 198));
        //PEN
        private Pen numberGridPen = new Pen(Color.FromArgb(153, 153, 153), 1);
        private Pen dataGridPen = new Pen(Color.FromArgb(212, 212, 212), 1);
        /// <summary>
        /// The 3-pixel selection border is centred on the range edges. InvalidateSelectRange
        /// inflates its repaint area by 3 pixels so the part outside the cells is erased too.
        /// </summary>
        private Pen selectBorderPen = new Pen(Color.FromArgb(33, 115, 70), 3);
        //SIZE
        private int[] rowNumberWidth = new int[] { 38, 38, 38, 48, 58, 68, 78 }; //LEFT size
        /// <summary>
        /// Recomputed in RecalcLayout from rowNumberWidth. Every pixel conversion subtracts or adds
        /// it, so all hit-testing and drawing depend on RecalcLayout having run.
        /// </summary>
        private int leftWidth = 38;
        private int headerHeight = 24; //Top size
        private int defaultColumnWidth = 71;
        private int defaultRowHeight = 24;
        /// <summary>
        /// Sparse tables kept sorted by ascending Index with no duplicate Index, by
        /// SetColumnWidthInfo and SetRowHeightInfo. Only explicitly sized columns and rows appear
        /// in them.
        /// </summary>
        private List<DISTANCINFO> columnWidthInfoList = new List<DISTANCINFO>(); //SetColumnWidthInfo()/ClearColumnWidthInfo()
        private List<DISTANCINFO> rowHeightInfoList = new List<DISTANCINFO>();   //SetRowHeightInfo()/ClearRowHeightInfo()
        /// <summary>
        /// Dense tables built by ReflectLayout, reaching up to the highest explicit index. The
        /// position list holds each column's left edge in sheet pixels, starting at 0.
        /// GetColumnPosition extends them past their end with default sizes.
        /// </summary>
        private List<int> columnWidthList = new List<int>();
        private List<int> columnPositionList = new List<int>();
        private List<int> rowHeightList = new List<int>();
        private List<int> rowPositionList = new List<int>();
        //CELLINFO
        private List<CellInfo> cellInfoList = new List<CellInfo>();
        //GRID
        private bool drawGrid = true;
        //POINT
        private Point topLeftCell = new Point(0, 0);
        private Size usedRange = new Size(0, 0);
        /// <summary>
        /// -1 in X means nothing is selected. Mouse, keys and the public setters all check or
        /// overwrite this. selectStartCell is the anchor (active cell), and selectEndCell follows
        /// the mouse or Shift+arrow.
        /// </summary>
        private Point selectStartCell = new Point(-1, -1);
        private Point selectEndCell = new Point(-1, -1);
        //RECT
        private Rectangle selectRange;//.Width .Height (not right,bottom) Cell size
        /// <summary>
        /// Set by a mouse-down inside the data area and cleared on mouse-up, so that MouseMove only
        /// extends the selection during a drag.
        /// </summary>
        private bool isDragging;
        //region ************************

        private Rectangle allSelectRect;
        private Rectangle columnNumberRect;
        private Rectangle rowNumberRect;
        private Rectangle dataRect;
        private Rectangle topRightSpaceRect;
        private Rectangle bottomLeftSpaceRect;
        private Rectangle bottomRightSpaceRect;
        private List<RangeInfo> rangeInfoList = new List<RangeInfo>();
        /// <summary>
        /// Merge blocks read from a workbook. Unlike a normal Rectangle, Width and Height hold the
        /// inclusive last column and row, so a block's column count is Width - X + 1. Null when
        /// nothing is loaded or the sheet has no merges.
        /// </summary>
        private List<Rectangle> mergeRectArray;
        private IContainer components;
        //region ********** COLUMNINFO ******************************
        private class DISTANCINFO
        {
            /// <summary>
            /// One explicit size: a zero-based column or row index and its width or height in
            /// pixels.
            /// </summary>
            public int Index;
            public int Distance;
            public DISTANCINFO(int index, int distance)
            {
                Index = index;
                Distance = distance;
            }
        }

        public void ClearColumnWidthInfo(int defaultColumnWidth)
        {
            // Only sets the default size and drops every explicit size. Nothing is repainted until
            // ReflectLayout runs.
            this.defaultColumnWidth = defaultColumnWidth;
            columnWidthInfoList.Clear();
        }
        public void SetColumnWidthInfo(int columnIndex, int width)
        {
            // FindIndex returns the first entry at or after columnIndex, which keeps the list
            // sorted. With entries 2 and 5, setting column 3 finds index 1 (entry 5) and inserts
            // before it, giving 2, 3, 5. Setting column 5 overwrites the width in place, and
            // setting column 9 finds nothing and appends.
            int index = columnWidthInfoList.FindIndex(x => columnIndex <= x.Index);
            if(index < 0)
            {
                columnWidthInfoList.Add(new DISTANCINFO(columnIndex, width));
                return;
            }
            if(columnWidthInfoList[index].Index == columnIndex)
            {
                columnWidthInfoList[index].Distance = width;
                return;
            }
            columnWidthInfoList.Insert(index, new DISTANCINFO(columnIndex, width));
        }

        public void ClearRowHeightInfo(int defaultRowHeight)
        {
            this.defaultRowHeight = defaultRowHeight;
            rowHeightInfoList.Clear();
        }
        public void SetRowHeightInfo(int rowIndex, int height)
        {
            // The same sorted insert-or-overwrite as SetColumnWidthInfo, applied to row heights.
            int index = rowHeightInfoList.FindIndex(x => rowIndex <= x.Index);
            if(index < 0)
            {
                rowHeightInfoList.Add(new DISTANCINFO(rowIndex, height));
                return;
            }
            if(rowHeightInfoList[index].Index == rowIndex)
            {
                rowHeightInfoList[index].Distance = height;
                return;
            }
            rowHeightInfoList.Insert(index, new DISTANCINFO(rowIndex, height));
        }

        public void ReflectLayout()
        {
            // Expands the sparse width table into one width and one left edge per column, filling
            // gaps with the default width. With default 71 and one entry {2:100}, widths become
            // [71,71,100] and positions [0,71,142]. Columns beyond index 2 are left to
            // GetColumnPosition.
            columnWidthList.Clear();
            columnPositionList.Clear();
            int nIndex = 0;
            int nCol = 0;
            int nColPos = 0;
            while(nIndex < columnWidthInfoList.Count)
            {
                while (nCol < columnWidthInfoList[nIndex].Index)
                {
                    columnWidthList.Add(defaultColumnWidth);
                    columnPositionList.Add(nColPos);
                    nColPos += defaultColumnWidth;
                    ++nCol;
                }
                columnWidthList.Add(columnWidthInfoList[nIndex].Distance);
                columnPositionList.Add(nColPos);
                nColPos += columnWidthInfoList[nIndex].Distance;
                ++nCol;
                ++nIndex;
            }
            //RowHeightList
            //------------------
            rowHeightList.Clear();
            rowPositionList.Clear();
            nIndex = 0;
            int nRow = 0;
            int nRowPos = 0;
            while (nIndex < rowHeightInfoList.Count)
            {
                while(nRow < rowHeightInfoList[nIndex].Index)
                {
                    rowHeightList.Add(defaultRowHeight);
                    rowPositionList.Add(nRowPos);
                    nRowPos += defaultRowHeight;
                    ++nRow;
                }
                rowHeightList.Add(rowHeightInfoList[nIndex].Distance);
                rowPositionList.Add(nRowPos);
                nRowPos += rowHeightInfoList[nIndex].Distance;
                ++nRow;
                ++nIndex;
            }
            // The used range is the largest start column and start row found in either list, not
            // the far edge of a span. RecalcLayout and SetScrollInfo size the row-number strip and
            // scroll ranges from it.
            usedRange = new Size(0, 0);
            foreach (CellInfo cellInfo in cellInfoList)
            {
                if (cellInfo.Column > usedRange.Width)
                    usedRange.Width = cellInfo.Column;
                if (cellInfo.Row > usedRange.Height)
                    usedRange.Height = cellInfo.Row;
            }
            foreach (RangeInfo rangeInfo in rangeInfoList)
            {
                if (rangeInfo.Column > usedRange.Width)
                    usedRange.Width = rangeInfo.Column;
                if (rangeInfo.Row > usedRange.Height)
                    usedRange.Height = rangeInfo.Row;
            }
            // Selection coordinates may not fit the new content, so the selection is cleared. An
            // empty selectRange makes drawData skip the selection frame.
            selectStartCell = new Point(-1, -1);
            selectEndCell = new Point(-1, -1);
            selectRange = new Rectangle();

            // RecalcLayout reads usedRange for the row-number width and scroll ranges, so it must
            // follow the used-range pass.
            RecalcLayout();
            Invalidate();//Redraw entirely
        }

        //region : EVENT HANDLER ***********************
        private void AdvGrid_Paint(object sender, PaintEventArgs e)
        {
            // Each region is painted only if the invalid clip rectangle reaches it, and each draw
            // call is clipped to its own region, so a column label or text overflow cannot bleed
            // into a neighbouring region.
            Graphics g = e.Graphics;
            Rectangle clipRect = e.ClipRectangle;
            if (clipRect.Top < headerHeight)
            {
                if (clipRect.Left < leftWidth)
                {
                    g.SetClip(allSelectRect);
                    drawAllSelect(g);
                }
                // The column header is drawn when the invalid area overlaps the band between the
                // row-number strip and the vertical scrollbar. The draw method gets only the
                // overlapping part, so it can skip columns outside it.
                if (clipRect.Right > leftWidth && clipRect.Left < dataRect.Right)
                {
                    g.SetClip(columnNumberRect);
                    drawColumnNumber(g, Rectangle.Intersect(clipRect, columnNumberRect));
                }
                if (clipRect.Right > dataRect.Right)
                {
                    g.SetClip(topRightSpaceRect);
                    g.FillRectangle(spaceBrush, topRightSpaceRect);
                }
            }
            // Anything below the header band belongs to the row-number strip or the data area.
            // Each draw method gets only its intersection with the invalid area.
            if (clipRect.Bottom > headerHeight)
            {
                if (clipRect.Left < leftWidth)
                {
                    g.SetClip(rowNumberRect);
                    drawRowNumber(g, Rectangle.Intersect(clipRect, rowNumberRect));
                }
                if (clipRect.Right > leftWidth)
                {
                    g.SetClip(dataRect);
                    drawData(g, Rectangle.Intersect(clipRect, dataRect));
                }
            }
        }
        //------------------------------
        private void AdvGrid_ClientSizeChanged(object sender, EventArgs e)
        {
            // Any resize changes dataRect, the scrollbar geometry and the scroll page sizes.
            RecalcLayout();
        }
        //------------------------------
        private void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // SetTopLeftCell writes the scrollbar's Value back. By then topLeftCell already equals
            // it, so the ValueChanged that this raises again passes an unchanged point and does
            // nothing.
            SetTopLeftCell(new Point(topLeftCell.X, vScrollBar.Value));
        }
        //------------------------------
        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            SetTopLeftCell(new Point(hScrollBar.Value, topLeftCell.Y));
        }
        //------------------------------
        private void AdvGrid_MouseDown(object sender, MouseEventArgs e)
        {
            if (dataRect.Contains(e.Location))
            {
                // GetCellPos snaps to the top-left cell of a merged block, so clicking anywhere in
                // a merged block selects it from its origin.
                Point cellPos = GetCellPos(e.Location);
                //Right click inside the selection keeps the selection
                if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right && selectRange.Contains(cellPos))
                    return;

                // Shift-click extends the existing selection from its anchor. A plain click, or
                // any click with no selection yet, moves the anchor too and raises
                // ActiveCellChanged.
                if (selectStartCell.X < 0 || (Control.ModifierKeys & Keys.Shift) != Keys.Shift)
                {
                    selectStartCell = cellPos;
                    if (ActiveCellChanged != null)
                        ActiveCellChanged(this, EventArgs.Empty);
                }
                selectEndCell = cellPos;
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                EnsureVisible(selectEndCell);
                SetSelectRange();
                // Lets MouseMove keep extending selectEndCell until MouseUp clears it.
                isDragging = true;
            }
            Focus();
        }
        //------------------------------
        private void AdvGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging)
                return;

            // Moves outside the data area are ignored, so a drag does not continue past the edge.
            // EnsureVisible still scrolls when the cell under the pointer is only partly visible.
            if (dataRect.Contains(e.Location))
            {
                selectEndCell = GetCellPos(e.Location);
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                EnsureVisible(selectEndCell);
                SetSelectRange();
            }
        }
        //------------------------------
        private void AdvGrid_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends a drag whatever button was released.
            isDragging = false;
        }
        //------------------------------
        private void AdvGrid_MouseWheel(object sender, MouseEventArgs e)
        {
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                //Shift + Wheel : horizontal scroll
                int column = topLeftCell.X - e.Delta / 120;
                if (column < 0)
                    column = 0;
                SetTopLeftCell(new Point(column, topLeftCell.Y));
                return;
            }
            int row = topLeftCell.Y - e.Delta / 120;
            // Clamped here and again in SetTopLeftCell. There is no upper bound, and
            // SetTopLeftCell raises the scrollbar maximum when needed.
            if (row < 0)
                row = 0;
            SetTopLeftCell(new Point(topLeftCell.X, row));
        }
        //------------------------------
        private void AdvGrid_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking every key as an input key lets the arrow keys reach this handler instead of
            // moving focus. The same handler is hooked to both scrollbars, so arrows still move
            // the selection while a scrollbar has focus.
            e.IsInputKey = true;
            if (selectStartCell.X < 0)
                return;

            // Without Shift the move starts from the active cell. With Shift it starts from the
            // moving end and only that end moves.
            Point cellPos = (Control.ModifierKeys & Keys.Shift) != Keys.Shift ? selectStartCell : selectEndCell;
            // Matches only a CellInfo that starts exactly at cellPos. Right and Down then jump
            // over its whole span. From a block at (2,1) that is 3 columns wide, Right goes to
            // (5,1).
            CellInfo cellInfo = cellInfoList.Find(x => x.Column == cellPos.X && x.Row == cellPos.Y);
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Left and Up stop at column or row 0 without changing the selection. Right
                    // and Down have no upper limit, and EnsureVisible grows the used range to
                    // follow.
                    if (cellPos.X == 0)
                        return;
                    cellPos.X--;
                    break;
                case Keys.Right:
                    cellPos.X += cellInfo == null ? 1 : cellInfo.Width;
                    break;
                case Keys.Up:
                    if (cellPos.Y == 0)
                        return;
                    cellPos.Y--;
                    break;
                case Keys.Down:
                    cellPos.Y += cellInfo == null ? 1 : cellInfo.Height;
                    break;
                default:
                    return;
            }
            // Snaps the target to the top-left of any merged block it lands in. Left from (5,1)
            // next to a block covering columns 2 to 4 reaches (4,1), then snaps to (2,1).
            cellPos = GetMergedCell(cellPos).Location;

            if (selectStartCell.X < 0 || (Control.ModifierKeys & Keys.Shift) != Keys.Shift)
            {
                selectStartCell = cellPos;
                if (ActiveCellChanged != null)
                    ActiveCellChanged(this, EventArgs.Empty);
            }
            selectEndCell = cellPos;
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
            EnsureVisible(selectEndCell);
            SetSelectRange();
        }

        //region : LAYOUT ***********************
        private void RecalcLayout()
        {
            Rectangle oldDataRect = dataRect;
            Rectangle clientRect = ClientRectangle;

            //Row number width depends on the number of digits
            int digits = (usedRange.Height + 100).ToString().Length;
            leftWidth = rowNumberWidth[digits - 1];

            // The data area is what remains after the row-number strip, the header and both
            // scrollbars. In a very small control these can be zero or negative, and SetScrollInfo
            // then leaves the scrollbars alone.
            int dataWidth = clientRect.Width - leftWidth - SystemInformation.VerticalScrollBarWidth;
            int dataHeight = clientRect.Height - headerHeight - SystemInformation.HorizontalScrollBarHeight;

            allSelectRect = new Rectangle(0, 0, leftWidth, headerHeight);
            columnNumberRect = new Rectangle(leftWidth, 0, dataWidth, headerHeight);
            rowNumberRect = new Rectangle(0, headerHeight, leftWidth, dataHeight);
            dataRect = new Rectangle(leftWidth, headerHeight, dataWidth, dataHeight);
            topRightSpaceRect = new Rectangle(leftWidth + dataWidth, 0, SystemInformation.VerticalScrollBarWidth, headerHeight);
            bottomLeftSpaceRect = new Rectangle(0, headerHeight + dataHeight, leftWidth, SystemInformation.HorizontalScrollBarHeight);
            bottomRightSpaceRect = new Rectangle(leftWidth + dataWidth, headerHeight + dataHeight, SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);

            // The scrollbars sit directly right of and below the data area, so their positions in
            // InitializeComponent are always replaced here.
            hScrollBar.Location = new Point(dataRect.Left, dataRect.Bottom);
            hScrollBar.Size = new Size(dataRect.Width, SystemInformation.HorizontalScrollBarHeight);
            vScrollBar.Location = new Point(dataRect.Right, dataRect.Top);
            vScrollBar.Size = new Size(SystemInformation.VerticalScrollBarWidth, dataRect.Height);
            SetScrollInfo();

            // When the data area grows, only the newly exposed strip (full height or width) is
            // invalidated, because ClientSizeChanged does not repaint the rest. Otherwise only the
            // spacer next to the scrollbar needs repainting.
            if (dataRect.Right > oldDataRect.Right)
                Invalidate(new Rectangle(oldDataRect.Right, 0, dataRect.Right - oldDataRect.Right, ClientSize.Height));
            else
                Invalidate(topRightSpaceRect);

            if (dataRect.Bottom > oldDataRect.Bottom)
            {
                Invalidate(new Rectangle(0, oldDataRect.Bottom, ClientSize.Width, dataRect.Bottom - oldDataRect.Bottom));
                return;
            }
            Invalidate(bottomLeftSpaceRect);
            Invalidate(bottomRightSpaceRect);
        }

        //region : DRAW ***********************
        private void drawAllSelect(Graphics g)
        {
            g.FillRectangle(numberBackBrush, allSelectRect);
            // The corner triangle is headerHeight - 8 pixels on a side (16 with the default
            // header) and sits 3 pixels in from the corner box's bottom-right corner.
            int size = headerHeight - 8;
            Point[] triangle = new Point[]
            {
                new Point(leftWidth - size - 3, headerHeight - 3),
                new Point(leftWidth - 3, headerHeight - size - 3),
                new Point(leftWidth - 3, headerHeight - 3)
            };
            g.FillPolygon(triangleBrush, triangle);
        }
        //------------------------------
        private void drawColumnNumber(Graphics g, Rectangle drawRect)
        {
            // offset turns a sheet pixel into a screen pixel: screen x = GetColumnPosition(column)
            // - offset. start is the left edge of the invalid area in sheet pixels, and the loop
            // below skips columns that end before it, so only the visible labels are drawn.
            int offset = GetColumnPosition(topLeftCell.X) - leftWidth;
            int start = drawRect.Left + offset;
            int column = topLeftCell.X;
            while (GetColumnPosition(column + 1) < start)
                column++;

            int x = GetColumnPosition(column) - offset;
            while (x < drawRect.Right)
            {
                // Columns past the dense width table use the default width, the same rule
                // GetColumnPosition follows, so labels stay aligned with the data columns.
                int width = column < columnWidthList.Count ? columnWidthList[column] : defaultColumnWidth;
                Rectangle rect = new Rectangle(x, 0, width, headerHeight);
                g.FillRectangle(numberBackBrush, rect);
                g.DrawLine(numberGridPen, rect.Left, rect.Top, rect.Left, rect.Bottom);
                g.DrawLine(numberGridPen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
                //Column name : A..Z, AA..ZZ, AAA..
                string columnName = "";
                // Bijective base 26. Column 0 gives number 1, which is "A". Column 25 gives "Z".
                // Column 26 gives 27: (27-1)%26 = 0 gives "A", then (27-1)/26 = 1 gives another
                // "A", so "AA".
                for (int number = column + 1; number > 0; number = (number - 1) / 26)
                    columnName = (char)('A' + (number - 1) % 26) + columnName;
                DrawText(g, columnName, columnNumberFont, numberTextBrush, rect, HAlign.Center, VAlign.Center, false);
                x += width;
                column++;
            }
        }
        //------------------------------
        private void drawRowNumber(Graphics g, Rectangle drawRect)
        {
            // Same mapping as drawColumnNumber along the vertical axis: skip rows that end above
            // the invalid area, then draw until past its bottom. Labels are one-based (row 0 shows
            // "1").
            int offset = GetRowPosition(topLeftCell.Y) - headerHeight;
            int start = drawRect.Top + offset;
            int row = topLeftCell.Y;
            while (GetRowPosition(row + 1) < start)
                row++;

            int y = GetRowPosition(row) - offset;
            while (y < drawRect.Bottom)
            {
                int height = row < rowHeightList.Count ? rowHeightList[row] : defaultRowHeight;
                Rectangle rect = new Rectangle(0, y, leftWidth, height);
                g.FillRectangle(numberBackBrush, rect);
                g.DrawLine(numberGridPen, 0, rect.Top, rect.Right, rect.Top);
                g.DrawLine(numberGridPen, rect.Right, rect.Top, rect.Right, rect.Bottom);
                DrawText(g, (row + 1).ToString(), rowNumberFont, numberTextBrush, rect, HAlign.Center, VAlign.Center, false);
                y += height;
                row++;
            }
        }
        //------------------------------
        private void drawData(Graphics g, Rectangle drawRect)
        {
            // Works out the visible cell range, then paints in layers whose order matters: white
            // background, range fills, grid lines, merged blocks covering grid lines, borders,
            // text, and finally the selection shading and frame on top.
            int offsetX = GetColumnPosition(topLeftCell.X) - leftWidth;
            int offsetY = GetRowPosition(topLeftCell.Y) - headerHeight;
            int startX = drawRect.Left + offsetX;
            int startY = drawRect.Top + offsetY;

            //Visible cell range
            int firstColumn = topLeftCell.X;
            while (GetColumnPosition(firstColumn + 1) < startX)
                firstColumn++;
            int lastColumn = firstColumn;
            // The loop stops at the first column starting beyond the area, so lastColumn is one
            // past the last visible column. The inclusive loops below therefore also draw the
            // boundary line after the last visible column.
            while (GetColumnPosition(lastColumn) <= drawRect.Right + offsetX)
                lastColumn++;
            int firstRow = topLeftCell.Y;
            while (GetRowPosition(firstRow + 1) < startY)
                firstRow++;
            int lastRow = firstRow;
            while (GetRowPosition(lastRow) <= drawRect.Bottom + offsetY)
                lastRow++;

            g.FillRectangle(defaultBackBrush, drawRect);

            //Back color
            foreach (RangeInfo rangeInfo in rangeInfoList)
            {
                // The overlap test is inclusive at both ends, so a block touching the visible
                // range by one column or row is still filled. Clipping to dataRect hides any part
                // outside.
                if (rangeInfo.BackBrush != null &&
                    rangeInfo.Column <= lastColumn && rangeInfo.Column + rangeInfo.Width >= firstColumn &&
                    rangeInfo.Row <= lastRow && rangeInfo.Row + rangeInfo.Height >= firstRow)
                {
                    int left = GetColumnPosition(rangeInfo.Column) - offsetX;
                    int top = GetRowPosition(rangeInfo.Row) - offsetY;
                    int right = GetColumnPosition(rangeInfo.Column + rangeInfo.Width) - offsetX;
                    int bottom = GetRowPosition(rangeInfo.Row + rangeInfo.Height) - offsetY;
                    g.FillRectangle(rangeInfo.BackBrush, left, top, right - left, bottom - top);
                }
            }

            //Grid
            if (drawGrid)
            {
                for (int row = firstRow; row <= lastRow; row++)
                {
                    int y = GetRowPosition(row) - offsetY;
                    g.DrawLine(dataGridPen, dataRect.Left, y, dataRect.Right, y);
                }
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    int x = GetColumnPosition(column) - offsetX;
                    g.DrawLine(dataGridPen, x, dataRect.Top, x, dataRect.Bottom);
                }
            }

            //Merged cells
            foreach (CellInfo cellInfo in cellInfoList)
            {
                // Only spans larger than 1x1 are repainted. Filling the block over the grid hides
                // its inner grid lines. The fill comes from the first RangeInfo whose rectangle
                // contains the whole block, else white. The outline is then redrawn if grid lines
                // are on.
                if ((cellInfo.Width > 1 || cellInfo.Height > 1) &&
                    cellInfo.Column <= lastColumn && cellInfo.Column + cellInfo.Width >= firstColumn &&
                    cellInfo.Row <= lastRow && cellInfo.Row + cellInfo.Height >= firstRow)
                {
                    int left = GetColumnPosition(cellInfo.Column) - offsetX;
                    int top = GetRowPosition(cellInfo.Row) - offsetY;
                    int right = GetColumnPosition(cellInfo.Column + cellInfo.Width) - offsetX;
                    int bottom = GetRowPosition(cellInfo.Row + cellInfo.Height) - offsetY;
                    Rectangle cellRect = new Rectangle(cellInfo.Column, cellInfo.Row, cellInfo.Width, cellInfo.Height);
                    RangeInfo rangeInfo = rangeInfoList.Find(x => new Rectangle(x.Column, x.Row, x.Width, x.Height).Contains(cellRect));
                    Brush backBrush = rangeInfo == null || rangeInfo.BackBrush == null ? defaultBackBrush : rangeInfo.BackBrush;
                    g.FillRectangle(backBrush, left, top, right - left, bottom - top);
                    if (drawGrid)
                        g.DrawRectangle(dataGridPen, left, top, right - left, bottom - top);
                }
            }

            //Borders
            foreach (RangeInfo rangeInfo in rangeInfoList)
            {
                if (rangeInfo.Column <= lastColumn && rangeInfo.Column + rangeInfo.Width >= firstColumn &&
                    rangeInfo.Row <= lastRow && rangeInfo.Row + rangeInfo.Height >= firstRow)
                {
                    int left = GetColumnPosition(rangeInfo.Column) - offsetX;
                    int top = GetRowPosition(rangeInfo.Row) - offsetY;
                    int right = GetColumnPosition(rangeInfo.Column + rangeInfo.Width) - offsetX;
                    int bottom = GetRowPosition(rangeInfo.Row + rangeInfo.Height) - offsetY;
                    // A side is drawn only when both the Border and its pen exist. Edges come from
                    // position lookups, so a border on column c's right edge is at
                    // GetColumnPosition(c + Width), the left edge of the next column.
                    if (rangeInfo.LeftBorder != null && rangeInfo.LeftBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.LeftBorder.DrawPen, left, top, left, bottom);
                    if (rangeInfo.TopBorder != null && rangeInfo.TopBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.TopBorder.DrawPen, left, top, right, top);
                    if (rangeInfo.RightBorder != null && rangeInfo.RightBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.RightBorder.DrawPen, right, top, right, bottom);
                    if (rangeInfo.BottomBorder != null && rangeInfo.BottomBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.BottomBorder.DrawPen, left, bottom, right, bottom);
                    // DownBorder runs from top-left to bottom-right and UpBorder from bottom-left
                    // to top-right across the whole block.
                    if (rangeInfo.DownBorder != null && rangeInfo.DownBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.DownBorder.DrawPen, left, top, right, bottom);
                    if (rangeInfo.UpBorder != null && rangeInfo.UpBorder.DrawPen != null)
                        g.DrawLine(rangeInfo.UpBorder.DrawPen, left, bottom, right, top);
                    // The inner borders draw one line at each row boundary strictly inside the
                    // block. A block 3 rows high gets two horizontal lines and none on its outer
                    // edges.
                    if (rangeInfo.HorizontalBorder != null && rangeInfo.HorizontalBorder.DrawPen != null)
                    {
                        for (int row = rangeInfo.Row + 1; row < rangeInfo.Row + rangeInfo.Height; row++)
                        {
                            int y = GetRowPosition(row) - offsetY;
                            g.DrawLine(rangeInfo.HorizontalBorder.DrawPen, left, y, right, y);
                        }
                    }
                    if (rangeInfo.VerticalBorder != null && rangeInfo.VerticalBorder.DrawPen != null)
                    {
                        for (int column = rangeInfo.Column + 1; column < rangeInfo.Column + rangeInfo.Width; column++)
                        {
                            int x = GetColumnPosition(column) - offsetX;
                            g.DrawLine(rangeInfo.VerticalBorder.DrawPen, x, top, x, bottom);
                        }
                    }
                }
            }

            //Text
            foreach (CellInfo cellInfo in cellInfoList)
            {
                // Textless cells are skipped, but a merged textless cell has already been painted
                // in the merged-cell pass above.
                if (cellInfo.Text != string.Empty &&
                    cellInfo.Column <= lastColumn && cellInfo.Column + cellInfo.Width >= firstColumn &&
                    cellInfo.Row <= lastRow && cellInfo.Row + cellInfo.Height >= firstRow)
                {
                    int left = GetColumnPosition(cellInfo.Column) - offsetX;
                    int top = GetRowPosition(cellInfo.Row) - offsetY;
                    int right = GetColumnPosition(cellInfo.Column + cellInfo.Width) - offsetX;
                    int bottom = GetRowPosition(cellInfo.Row + cellInfo.Height) - offsetY;
                    Rectangle textRect = new Rectangle(left, top, right - left, bottom - top);
                    Font font = cellInfo.Font == null ? defaultFont : cellInfo.Font;
                    Brush textBrush = cellInfo.TextBrush == null ? defaultTextBrush : cellInfo.TextBrush;
                    // Measured with a 1024-pixel width limit, so the overflow width below is at
                    // most 1024.
                    SizeF textSize = g.MeasureString(cellInfo.Text, font, 1024, new StringFormat());
                    //Text wider than the cell overflows
                    if (textRect.Width < (int)textSize.Width)
                    {
                        switch (cellInfo.Halign)
                        {
                            case HAlign.Right:
                                textRect.X -= (int)textSize.Width - textRect.Width;
                                break;
                            case HAlign.Center:
                                textRect.X -= ((int)textSize.Width - textRect.Width) / 2;
                                break;
                        }
                        textRect.Width = (int)textSize.Width + 1;
                    }
                    DrawText(g, cellInfo.Text, font, textBrush, textRect, cellInfo.Halign, cellInfo.Valign, cellInfo.WrapText);
                }
            }

            //Selection
            if (!selectRange.IsEmpty)
            {
                // selectRange's Right and Bottom are one past the last selected cell, so their
                // positions are the far pixel edges.
                int left = GetColumnPosition(selectRange.Left) - offsetX;
                int top = GetRowPosition(selectRange.Top) - offsetY;
                int right = GetColumnPosition(selectRange.Right) - offsetX;
                int bottom = GetRowPosition(selectRange.Bottom) - offsetY;
                // The active cell is widened to its merged block, so a merged active cell stays
                // unshaded as a whole.
                Rectangle activeCell = GetMergedCell(selectStartCell);
                int activeLeft = GetColumnPosition(activeCell.Left) - offsetX;
                int activeTop = GetRowPosition(activeCell.Top) - offsetY;
                int activeRight = GetColumnPosition(activeCell.Right) - offsetX;
                int activeBottom = GetRowPosition(activeCell.Bottom) - offsetY;
                //Fill around the active cell
                g.FillRectangle(selectRectBrush, new Rectangle(left, top, right - left, activeTop - top));
                g.FillRectangle(selectRectBrush, new Rectangle(left, activeTop, activeLeft - left, activeBottom - activeTop));
                g.FillRectangle(selectRectBrush, new Rectangle(activeRight, activeTop, right - activeRight, activeBottom - activeTop));
                g.FillRectangle(selectRectBrush, new Rectangle(left, activeBottom, right - left, bottom - activeBottom));
                g.DrawRectangle(selectBorderPen, left, top, right - left, bottom - top);
            }
        }
        //------------------------------
        private void DrawText(Graphics g, string text, Font font, Brush brush, RectangleF layoutRectangle, HAlign halign, VAlign valign, bool wrapText)
        {
            StringFormat format = new StringFormat();
            // Vertical Justify and Distributed have no case here and are centred.
            switch (valign)
            {
                case VAlign.Bottom:
                    format.LineAlignment = StringAlignment.Far;
                    break;
                case VAlign.Top:
                    format.LineAlignment = StringAlignment.Near;
                    break;
                default:
                    format.LineAlignment = StringAlignment.Center;
                    break;
            }

            // Distributed text with two or more characters puts the first character flush left,
            // the last flush right, and centres the rest at evenly spaced points between their
            // centres. Width 100, five characters, first and last 10 wide: span 90, centres at 5,
            // 27.5, 50, 72.5 and 95. Each middle character gets a box one step (22.5) wide.
            if (halign == HAlign.Distributed && text.Length >= 2)
            {
                //First and last character at the edges, the rest spread evenly
                format.Alignment = StringAlignment.Near;
                g.DrawString(text.Substring(0, 1), font, brush, layoutRectangle, format);
                format.Alignment = StringAlignment.Center;
                if (text.Length > 2)
                {
                    SizeF firstSize = g.MeasureString(text.Substring(0, 1), font);
                    SizeF lastSize = g.MeasureString(text.Substring(text.Length - 1), font);
                    float span = layoutRectangle.Width - (firstSize.Width + lastSize.Width) / 2;
                    float charWidth = span / (text.Length - 1);
                    RectangleF charRect = new RectangleF(0, layoutRectangle.Top, charWidth, layoutRectangle.Height);
                    for (int i = 1; i < text.Length - 1; i++)
                    {
                        charRect.X = layoutRectangle.Left + firstSize.Width / 2 + i * span / (text.Length - 1) - charWidth / 2;
                        g.DrawString(text.Substring(i, 1), font, brush, charRect, format);
                    }
                }
                format.Alignment = StringAlignment.Far;
                g.DrawString(text.Substring(text.Length - 1), font, brush, layoutRectangle, format);
                return;
            }

            // Center, Justify, and Distributed text shorter than two characters all end up
            // centred.
            switch (halign)
            {
                case HAlign.Left:
                    format.Alignment = StringAlignment.Near;
                    break;
                case HAlign.Right:
                    format.Alignment = StringAlignment.Far;
                    break;
                default:
                    format.Alignment = StringAlignment.Center;
                    break;
            }
            // NoClip lets overflowing text from drawData draw past its rectangle. The Graphics
            // clip set in AdvGrid_Paint still stops it at dataRect. Without wrapText the text
            // stays on one line.
            format.FormatFlags = wrapText ? StringFormatFlags.NoClip : StringFormatFlags.NoClip | StringFormatFlags.NoWrap;
            g.DrawString(text, font, brush, layoutRectangle, format);
        }

        //region : SCROLL ***********************
        private void SetTopLeftCell(Point newTopLeftCell)
        {
            // Only the lower bound is enforced. A larger column or row is accepted, and the
            // scrollbar maximum grows to hold it.
            if (newTopLeftCell.X < 0)
                newTopLeftCell.X = 0;
            if (newTopLeftCell.Y < 0)
                newTopLeftCell.Y = 0;

            if (newTopLeftCell.X != topLeftCell.X)
            {
                // The pixel shift is the old left position minus the new one. Scrolling right
                // gives a negative amount, which moves the existing pixels left. The header and
                // data area are shifted by the same amount to keep labels aligned.
                int amount = GetColumnPosition(topLeftCell.X) - GetColumnPosition(newTopLeftCell.X);
                ScrollArea(amount, 0, columnNumberRect, columnNumberRect);
                ScrollArea(amount, 0, dataRect, dataRect);
                // topLeftCell is updated before the scrollbar Value, so the ValueChanged this
                // causes finds no change. The maximum is raised first because a ScrollBar does not
                // accept a Value above its Maximum.
                topLeftCell.X = newTopLeftCell.X;
                if (topLeftCell.X > hScrollBar.Maximum)
                    hScrollBar.Maximum = topLeftCell.X;
                hScrollBar.Value = topLeftCell.X;
            }
            if (newTopLeftCell.Y != topLeftCell.Y)
            {
                // Rows scroll the row-number strip and data area together, in the same way as
                // columns.
                int amount = GetRowPosition(topLeftCell.Y) - GetRowPosition(newTopLeftCell.Y);
                ScrollArea(0, amount, rowNumberRect, rowNumberRect);
                ScrollArea(0, amount, dataRect, dataRect);
                topLeftCell.Y = newTopLeftCell.Y;
                if (topLeftCell.Y > vScrollBar.Maximum)
                    vScrollBar.Maximum = topLeftCell.Y;
                vScrollBar.Value = topLeftCell.Y;
            }
        }
        //------------------------------
        private void ScrollArea(int XAmount, int YAmount, Rectangle scrollRect, Rectangle clipRect)
        {
            // Win32 RECT stores right and bottom edges instead of width and height, so each
            // Rectangle is converted field by field. The window moves the pixels inside
            // scrollRect, and Windows invalidates the strip they leave, which AdvGrid_Paint then
            // fills.
            RECT scroll;
            scroll.left = scrollRect.Left;
            scroll.top = scrollRect.Top;
            scroll.right = scrollRect.Right;
            scroll.bottom = scrollRect.Bottom;
            RECT clip;
            clip.left = clipRect.Left;
            clip.top = clipRect.Top;
            clip.right = clipRect.Right;
            clip.bottom = clipRect.Bottom;
            ScrollWindow(Handle, XAmount, YAmount, ref scroll, ref clip);
        }
        //------------------------------
        private void SetScrollInfo()
        {
            // Nothing is set while the data area has no size, and the LargeChange formulas below
            // would divide by a position computed for that empty state.
            if (dataRect.Width <= 0 || dataRect.Height <= 0)
                return;

            // Scroll ranges cover the used range plus 5 columns and 10 rows of margin. LargeChange
            // is about how many average-width columns fit: with a used width of 15, 20 columns of
            // 71 pixels span 1420, and a 500-pixel area gives 20*500/1420 = 7.
            int columnCount = usedRange.Width + 5;
            int rowCount = usedRange.Height + 10;
            hScrollBar.Minimum = 0;
            hScrollBar.Maximum = columnCount;
            hScrollBar.LargeChange = columnCount * dataRect.Width / GetColumnPosition(columnCount);
            hScrollBar.Value = topLeftCell.X;
            vScrollBar.Minimum = 0;
            vScrollBar.Maximum = rowCount;
            vScrollBar.LargeChange = rowCount * dataRect.Height / GetRowPosition(rowCount);
            vScrollBar.Value = topLeftCell.Y;
        }
        //------------------------------
        private void EnsureVisible(Point cellPos)
        {
            // Works on the cell's merged block. The used range grows to the block's far edge
            // first, so the scroll range can reach it before scrolling.
            Rectangle cellRect = GetMergedCell(cellPos);
            if (cellRect.Right > usedRange.Width)
            {
                usedRange.Width = cellRect.Right;
                SetScrollInfo();
            }
            if (cellRect.Bottom > usedRange.Height)
            {
                usedRange.Height = cellRect.Bottom;
                SetScrollInfo();
            }

            int offsetX = GetColumnPosition(topLeftCell.X) - leftWidth;
            int offsetY = GetRowPosition(topLeftCell.Y) - headerHeight;
            Point newTopLeftCell = topLeftCell;
            // A block starting left of or above the top-left cell becomes the new top-left edge.
            if (cellRect.Left < topLeftCell.X)
                newTopLeftCell.X = cellRect.Left;
            if (cellRect.Top < topLeftCell.Y)
                newTopLeftCell.Y = cellRect.Top;

            // right and bottom are screen pixels of the block's far edges. When right is past the
            // data area, candidate first columns are tried from the block's last column leftward
            // until the span to the block's right edge no longer fits, then one is stepped back.
            // That gives the leftmost first column that still shows the whole right edge.
            int right = GetColumnPosition(cellRect.Right) - offsetX;
            if (right > dataRect.Right)
            {
                newTopLeftCell.X = cellRect.Right - 1;
                // Example: 300-pixel data area, 71-pixel columns, block at column 10. Spans from
                // columns 10, 9, 8 and 7 are 71, 142, 213 and 284. Column 6 gives 355 > 300, so
                // the loop breaks and the top-left column becomes 7. The offset cancels out of
                // each difference.
                while (newTopLeftCell.X >= 0)
                {
                    if (right - (GetColumnPosition(newTopLeftCell.X) - offsetX) > dataRect.Width)
                        break;
                    newTopLeftCell.X--;
                }
                newTopLeftCell.X++;
            }
            int bottom = GetRowPosition(cellRect.Bottom) - offsetY;
            // The same search for rows, against the data area's height.
            if (bottom > dataRect.Bottom)
            {
                newTopLeftCell.Y = cellRect.Bottom - 1;
                while (newTopLeftCell.Y >= 0)
                {
                    if (bottom - (GetRowPosition(newTopLeftCell.Y) - offsetY) > dataRect.Height)
                        break;
                    newTopLeftCell.Y--;
                }
                newTopLeftCell.Y++;
            }

            if (newTopLeftCell.X != topLeftCell.X || newTopLeftCell.Y != topLeftCell.Y)
                SetTopLeftCell(newTopLeftCell);
        }

        //region : SELECTION ***********************
        private void SetSelectRange()
        {
            // Normalizes the two corners so the range is the same whichever way the user dragged.
            int left = Math.Min(selectStartCell.X, selectEndCell.X);
            int top = Math.Min(selectStartCell.Y, selectEndCell.Y);
            int right = Math.Max(selectStartCell.X, selectEndCell.X);
            int bottom = Math.Max(selectStartCell.Y, selectEndCell.Y);

            //Widen the range until it holds every merged cell it touches
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (CellInfo cellInfo in cellInfoList)
                {
                    if (cellInfo.Width <= 1 && cellInfo.Height <= 1)
                        continue;
                    if (right >= cellInfo.Column && left < cellInfo.Column + cellInfo.Width &&
                        bottom >= cellInfo.Row && top < cellInfo.Row + cellInfo.Height)
                    {
                        if (cellInfo.Column < left)
                        {
                            left = cellInfo.Column;
                            changed = true;
                        }
                        if (cellInfo.Column + cellInfo.Width - 1 > right)
                        {
                            right = cellInfo.Column + cellInfo.Width - 1;
                            changed = true;
                        }
                        if (cellInfo.Row < top)
                        {
                            top = cellInfo.Row;
                            changed = true;
                        }
                        if (cellInfo.Row + cellInfo.Height - 1 > bottom)
                        {
                            bottom = cellInfo.Row + cellInfo.Height - 1;
                            changed = true;
                        }
                    }
                }
            }
            // The old frame is invalidated before selectRange changes and the new one after, so
            // both areas repaint.
            InvalidateSelectRange();
            selectRange = new Rectangle(left, top, right - left + 1, bottom - top + 1);
            InvalidateSelectRange();
        }
        //------------------------------
        private void InvalidateSelectRange()
        {
            // A negative Left means no valid range. The empty Rectangle that ReflectLayout sets
            // has Left 0 and still passes.
            if (selectRange.Left < 0)
                return;

            int offsetX = GetColumnPosition(topLeftCell.X) - leftWidth;
            int offsetY = GetRowPosition(topLeftCell.Y) - headerHeight;
            int left = GetColumnPosition(selectRange.Left) - offsetX;
            int top = GetRowPosition(selectRange.Top) - offsetY;
            int right = GetColumnPosition(selectRange.Right) - offsetX;
            int bottom = GetRowPosition(selectRange.Bottom) - offsetY;
            // The 3-pixel margin on every side covers the part of the 3-pixel selection border
            // drawn outside the cells.
            Invalidate(new Rectangle(left - 3, top - 3, right - left + 6, bottom - top + 6));
        }

        //region : PRIVATE Method ***********************
        //****************************************
        //Get CellInfo
        //------------------------------
        private Point GetCellPos(Point point)
        {
            if (!dataRect.Contains(point))
                return new Point(-1, -1);

            // Converts the screen point into sheet pixels using the same offset as drawing. The
            // column search starts at topLeftCell because any point inside dataRect is at or after
            // its left edge.
            point.X += GetColumnPosition(topLeftCell.X) - leftWidth;
            point.Y += GetRowPosition(topLeftCell.Y) - headerHeight;

            int columnIndex = topLeftCell.X;
            // A pixel exactly on a boundary belongs to the column to its right, since the loop
            // advances while the next column's left edge is less than or equal to the point.
            while (GetColumnPosition(columnIndex + 1) <= point.X)
                columnIndex++;

            int rowIndex = topLeftCell.Y;
            while (GetRowPosition(rowIndex + 1) <= point.Y)
                rowIndex++;

            return GetMergedCell(new Point(columnIndex, rowIndex)).Location;
        }
        //------------------------------
        private int GetColumnPosition(int index)
        {
            // Returns the left edge of column index in sheet pixels, which is the sum of the
            // widths before it, so GetColumnPosition(c + w) is the right edge of a span. Negative
            // indices give 0. Past the dense table, positions continue from the end of the last
            // column in default steps.
            if (index < 0)
                return 0;

            if (index < columnPositionList.Count)
                return columnPositionList[index];
            else   //Total(ColumnWidthList) + defaultColumnWidth * x
                return (columnPositionList.Count == 0 ? 0 : columnPositionList[columnPositionList.Count - 1] + columnWidthList[columnWidthList.Count - 1]) + (index - columnPositionList.Count) * defaultColumnWidth;
        }
        //------------------------------
        private int GetRowPosition(int index)
        {
            // Same rule as GetColumnPosition, using the row tables and defaultRowHeight.
            if (index < 0)
                return 0;

            if (index < rowPositionList.Count)
                return rowPositionList[index];
            else   //Total(RowHeightsList) + defaultRowHeight * x
                return (rowPositionList.Count == 0 ? 0 : rowPositionList[rowPositionList.Count - 1] + rowHeightList[rowHeightList.Count - 1]) + (index - rowPositionList.Count) * defaultRowHeight;
        }
        //get Merge information
        //------------------------------
        private Rectangle GetMergedCell(Point cellPos)
        {
            // Returns the whole block covering cellPos in cell units, or a 1x1 rectangle at
            // cellPos when no CellInfo covers it.
            CellInfo cellInfo = GetCellInfo(cellPos);
            //rows / columns 
            return new Rectangle(cellInfo.Column, cellInfo.Row, cellInfo.Width, cellInfo.Height);
        }
        //------------------------------
        CellInfo GetCellInfo(Point cellPos)
        {
            // A linear scan that returns the first CellInfo in list order whose span contains the
            // point. Overlapping spans resolve by list order.
            foreach (CellInfo cellInfo in cellInfoList)
            {
                if (cellPos.X >= cellInfo.Column && cellPos.X < cellInfo.Column + cellInfo.Width &&
                     cellPos.Y >= cellInfo.Row && cellPos.Y < cellInfo.Row + cellInfo.Height)
                {
                    //Get Data exist "(Column/Width) (Row/Height)"
                    return cellInfo;
                }
            }
            // The fallback CellInfo is new and is not added to cellInfoList.
            return new CellInfo(cellPos.X, cellPos.Y, 1, 1, null);
        }//End-Function
        //region *********************************************
        //**************************************
        //------------------------------
        public void InitExcelGridView()
        {
            // Resets sizes to 71 by 24 and empties both content lists. ReflectLayout then clears
            // the selection, recalculates the layout and repaints an empty grid.
            ClearColumnWidthInfo(71);
            ClearRowHeightInfo(24);
            RangeInfoList.Clear();
            CellInfoList.Clear();
            ReflectLayout();

            // Also blanks sheetName, which SetExcelGridView relies on only after calling this.
            fileName = sheetName = "";
            sheetNo = -1;
            mergeRectArray = null;
        }
        private string fileName = "";
        public string FileName
        {
            // Write-only: setting a path loads the workbook right away. A null or empty path
            // clears the grid instead.
            set { SetExcelGridView(value, true); }
        }
        private string sheetName = "";
        public string SheetName
        {
            // Chooses the sheet for the next FileName load, and after a load holds the loaded
            // sheet's name. Setting it alone does not reload.
            set { sheetName = value; }
            get { return sheetName; }
        }
        private int sheetNo = -1;
        public List<Rectangle> MergeCells
        {
            // Exposes mergeRectArray itself. Width and Height are inclusive end indices, and the
            // value is null when no merges were read.
            get{ return mergeRectArray; }
        }
        private void SetExcelGridView(string excelFileName, bool isSelect)
        {
            // An empty path clears the grid and skips the library entirely.
            if (string.IsNullOrEmpty(excelFileName))
            {
                InitExcelGridView();
                return;
            }
            VBReport.CoreComponent objCoreComponent = new VBReport.CoreComponent();
            string fileExtension = System.IO.Path.GetExtension(excelFileName);
            // ".xls" selects the xls reader in any letter case. ".xlsx" does not match, because the
            // comparison runs over the extension's length, so it falls through to xlsx.
            if (string.Compare(fileExtension, 0, ".xls", 0, fileExtension.Length, true) == 0)
                objCoreComponent.ExcelFileType = VBReport.ExcelFileType.Xls;
            else
                objCoreComponent.ExcelFileType = VBReport.ExcelFileType.Xlsx;
            objCoreComponent.OpenBook(excelFileName, null);
            int i;
            int sheetCount = objCoreComponent.SheetCount;
            List<string> sheetList = new List<string>();
            // Reading each name changes the current sheet index. The sheet wanted is set again at
            // 1052 from sheetName.
            for (i = 0; i < sheetCount; i++)
            {
                objCoreComponent.SheetNo = i;
                sheetList.Add(objCoreComponent.SheetName);
            }
            sheetNo = objCoreComponent.SheetNo2(sheetName);
            objCoreComponent.SheetNo = sheetNo;
            VBReport.Document objDocument = new VBReport.Document("CellDesigner", VBReport.StreamMode.Memory);
            objDocument.ExcelFileType = objCoreComponent.ExcelFileType; /////// ExcelFileType
            VBReport.View objView = new VBReport.View();
            objView.SetDpi(96, 96);
            objView.Document = objDocument;
            // Gets the current sheet's name from the core for this file type. SetViewData returns
            // the number of sheet views, which replaces the earlier sheet count.
            if (objDocument.ExcelFileType == VBReport.ExcelFileType.Xlsx)
            {
                sheetName = objCoreComponent.XlsxCore.SheetName;/////// xlsx
                sheetCount = objDocument.SetViewData(objCoreComponent.XlsxCore);
            }
            else
            {
                sheetName = objCoreComponent.XlsCore.SheetName;/////// xls
                sheetCount = objDocument.SetViewData(objCoreComponent.XlsCore);
            }
            objDocument.Close();
            // Without sheet views the book is closed and the grid is left as it was, because
            // InitExcelGridView has not run yet.
            if(sheetCount == 0)
            {
                objCoreComponent.CloseBook(false);
                return;
            }
            List<VBReport.PageData> pageList = null;
            VBReport.ViewData objViewData = null;
            for (i = 0; i < sheetCount; i++)
            {
                // The name match ignores case. Only the matching view is kept, and MakeItem is
                // given its index.
                if (string.Compare(sheetName, objDocument.ViewData[i].sheetName, true) == 0)
                {
                    objViewData = objDocument.ViewData[i];
                    //Get Drawing object : Shape/Control ... pageList
                    objView.MakeItem(objViewData, i, ref pageList);
                    break;
                }
            }
            // If no view matches, the grid is again left untouched.
            if (objViewData == null)
            {
                objCoreComponent.CloseBook(false);
                return;
            }
            objCoreComponent.GetVarNames();
            // InitExcelGridView clears the old content and blanks sheetName and sheetNo, so those
            // two are set after it.
            InitExcelGridView();
            sheetName = objViewData.sheetName;
            sheetNo = objCoreComponent.SheetNo;
            // selectRect uses the inclusive-end form: X and Y are 0, Width is the last column
            // index and Height the last row index. Every width and height from the view is copied,
            // zero ones included, so later code treats zero as a hidden column or row.
            Rectangle selectRect = new Rectangle(0, 0, objViewData.cellWidth.Length - 1, objViewData.cellHeight.Length - 1);
            for (int x = selectRect.X; x <= selectRect.Width; x++)
            {
                SetColumnWidthInfo(x, objViewData.cellWidth[x]);
            }
            for (int y = selectRect.Y; y <= selectRect.Height; y++)
            {
                SetRowHeightInfo(y, objViewData.cellHeight[y]);
            }
            mergeRectArray = null;
            if (objViewData.mergeRectArray != null)
            {
                mergeRectArray = new List<Rectangle>();
                foreach (Rectangle rect in objViewData.mergeRectArray)
                {
                    // Keeps merges that overlap the sheet's bounds, clamps them to those bounds,
                    // and shifts them by selectRect's origin. With the origin at (0,0), the shift
                    // changes nothing.
                    if (rect.X <= selectRect.Width && rect.Y <= selectRect.Height && rect.Width >= selectRect.X && rect.Height >= selectRect.Y)
                    {
                        Rectangle clippedRect = rect;
                        if (clippedRect.X < selectRect.X)
                            clippedRect.X = selectRect.X;
                        if (clippedRect.Y < selectRect.Y)
                            clippedRect.Y = selectRect.Y;
                        if (clippedRect.Width > selectRect.Width)
                            clippedRect.Width = selectRect.Width;
                        if (clippedRect.Height > selectRect.Height)
                            clippedRect.Height = selectRect.Height;
                        clippedRect.X -= selectRect.X;
                        clippedRect.Width -= selectRect.X;
                        clippedRect.Y -= selectRect.Y;
                        clippedRect.Height -= selectRect.Y;
                        mergeRectArray.Add(clippedRect);
                    }
                }
            }
            // prevCellAttrInfo and hasPrevCell describe the last cell that got a RangeInfo and are
            // used to avoid drawing a shared left/right border twice.
            VBReport.CellAttrInfo cellAttrInfo, prevCellAttrInfo;
            cellAttrInfo = new VBReport.CellAttrInfo();
            prevCellAttrInfo = new VBReport.CellAttrInfo();
            bool hasPrevCell = false;
            //Pattern
            int cellCount = objViewData.cellData.Count;
            // Pattern bitmaps are cached per load by pattern, foreground and background, so
            // identical pattern fills share one bitmap. Each cell still gets its own TextureBrush.
            Dictionary<string, Bitmap> dicPattern = new Dictionary<string, Bitmap>();
            for (i = 0; i < cellCount; i++)
            {
                int start = 0;
                int length = 0;
                VBReport.CellData cellData = objViewData.cellData[i];
                // cellData.start is in inclusive-end form too (Width and Height are the last
                // column and row). Cells that start outside the sheet's width or height arrays or
                // outside selectRect, end before its origin, or start at a negative index are
                // skipped.
                if (cellData.start.X >= objViewData.cellWidth.Length
                     || cellData.start.X > selectRect.Width
                     || cellData.start.Y >= objViewData.cellHeight.Length
                     || cellData.start.Y > selectRect.Height
                     || cellData.start.Width < selectRect.X
                     || cellData.start.Height < selectRect.Y
                     || cellData.start.X < 0
                     || cellData.start.Y < 0)
                {   //index out of cellWidth
                    continue;
                }
                // A cell whose every spanned column has width 0 is hidden and skipped. The loop
                // stops at the array length if the span runs past it.
                bool columnEmpty = true;
                for (int n = cellData.start.X; n <= cellData.start.Width && n < objViewData.cellWidth.Length; n++)
                {
                    if (objViewData.cellWidth[n] != 0)
                    {
                        columnEmpty = false;
                        break;
                    }
                }
                if (columnEmpty)
                    continue;
                // Likewise a cell whose every spanned row has height 0 is skipped.
                bool rowEmpty = true;
                for (int n = cellData.start.Y; n <= cellData.start.Height && n < objViewData.cellHeight.Length; n++)
                {
                    if (objViewData.cellHeight[n] != 0)
                    {
                        rowEmpty = false;
                        break;
                    }
                }
                if (rowEmpty)
                    continue;
                //***************************//
                if (cellData.pos >= 0)
                {
                    // Moves to the cell's record. The two reads give an index into attrInfo and a
                    // text length. ReadTextInfo later reads with no seek in between, so these
                    // reads must stay in this order.
                    objDocument.Seek(cellData.pos, System.IO.SeekOrigin.Begin);
                    objDocument.Read(ref start);
                    objDocument.Read(ref length);
                    cellAttrInfo = objViewData.attrInfo[start];
                    // Moves the cell into selectRect's coordinates and clamps negatives to 0. With
                    // selectRect at the origin this changes nothing.
                    cellData.start.X -= selectRect.X;
                    cellData.start.Y -= selectRect.Y;
                    cellData.start.Width -= selectRect.X;
                    cellData.start.Height -= selectRect.Y;
                    if (cellData.start.X < 0)
                        cellData.start.X = 0;
                    if (cellData.start.Y < 0)
                        cellData.start.Y = 0;
                    if (cellData.start.Width < 0)
                        cellData.start.Width = 0;
                    if (cellData.start.Height < 0)
                        cellData.start.Height = 0;
                    //bgcolor // Start CellColor
                    Brush backBrush = null;
                    Border leftBorder = null;
                    Border topBorder = null;
                    Border rightBorder = null;
                    Border bottomBorder = null;
                    Border downBorder = null;
                    Border upBorder = null;

                    //Cell-CLR
                    //------------------------------
                    if (cellAttrInfo.fls != 0)
                    {
                        // fls 0 leaves backBrush null, so drawData does not fill the cell. 1 is a
                        // solid colour. Any other value is a pattern built from the foreground and
                        // background colours.
                        if (cellAttrInfo.fls == 1)
                        {//solid color
                            if (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls)
                            {
                                // xls colours are palette indices resolved by the document. The
                                // xlsx branch reads red from the low byte, green from the next and
                                // blue from the third.
                                backBrush = new SolidBrush(objDocument.GetPalette(cellAttrInfo.icvBack));
                            }
                            else
                            {
                                backBrush = new SolidBrush(Color.FromArgb(
                                   ((cellAttrInfo.icvBack & 0x000000ff)),
                                   ((cellAttrInfo.icvBack & 0x0000ff00) >> 8),
                                   ((cellAttrInfo.icvBack & 0x00ff0000) >> 16)));
                            }
                        }//End-If
                        else
                        {
                            Bitmap bitmap = null;
                            // The key combines the pattern code with both colours in six hex
                            // digits, so different colour pairs never share a bitmap.
                            string key = cellAttrInfo.fls.ToString() + "-" + cellAttrInfo.icvFore.ToString("X6") + "-" + cellAttrInfo.icvBack.ToString("X6");
                            if (!dicPattern.ContainsKey(key))
                            {
                                bitmap = objView.GetPattern(cellAttrInfo.fls, cellAttrInfo.icvFore, cellAttrInfo.icvBack);
                                if (bitmap != null)
                                {
                                    dicPattern.Add(key, bitmap);
                                }
                            }
                            else
                            {
                                bitmap = dicPattern[key];
                            }
                            // If the pattern bitmap cannot be made, the cell stays unfilled.
                            if (bitmap != null)
                                backBrush = new TextureBrush(bitmap);
                        }
                    }
                    //------------------------------

                    //Line - CLR
                    //------------------------------
                    if (cellAttrInfo.dgTop > 0)
                    {
                        // Border style and weight both come from the same code through
                        // GetLineStyle and GetBorderWeight. The colour follows the same
                        // xls-or-xlsx rule as the fill.
                        topBorder = new Border(GetLineStyle(cellAttrInfo.dgTop),
                                                          GetBorderWeight(cellAttrInfo.dgTop),
                                                           (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                ? objDocument.GetPalette(cellAttrInfo.icvTop)
                                                                : Color.FromArgb(((cellAttrInfo.icvTop & 0x000000ff)),
                                                                                        ((cellAttrInfo.icvTop & 0x0000ff00) >> 8),
                                                                                        ((cellAttrInfo.icvTop & 0x00ff0000) >> 16))
                                                                ));
                    }
                    if (cellAttrInfo.dgBottom > 0)
                    {
                        bottomBorder = new Border(GetLineStyle(cellAttrInfo.dgBottom),
                                                             GetBorderWeight(cellAttrInfo.dgBottom),
                                                             (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                    ? objDocument.GetPalette(cellAttrInfo.icvBottom)
                                                                    : Color.FromArgb(((cellAttrInfo.icvBottom & 0x000000ff)),
                                                                                            ((cellAttrInfo.icvBottom & 0x0000ff00) >> 8),
                                                                                            ((cellAttrInfo.icvBottom & 0x00ff0000) >> 16))
                                                                         ));
                    }
                    if (cellAttrInfo.dgLeft > 0)
                    {
                        // The left border is dropped when the previous cell in the list covers the
                        // same rows, ends in the column just left of this one, starts in a visible
                        // column, and has a right border with the same code. That cell already
                        // draws the line, so it is not drawn twice.
                        bool drawLeftBorder = true;
                        if (hasPrevCell)
                        {
                            //Previous Cell
                            VBReport.CellData prevCellData = objViewData.cellData[i - 1];
                            if (cellData.start.Y == prevCellData.start.Y &&
                                 cellData.start.Height == prevCellData.start.Height &&
                                 cellData.start.X - 1 == prevCellData.start.Width &&
                                 objViewData.cellWidth[prevCellData.start.X] != 0 &&
                                 prevCellAttrInfo.dgRight == cellAttrInfo.dgLeft)
                            {
                                drawLeftBorder = false;
                            }
                        }
                        if (drawLeftBorder)
                        {
                            leftBorder = new Border(GetLineStyle(cellAttrInfo.dgLeft),
                                                              GetBorderWeight(cellAttrInfo.dgLeft),
                                                              (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                        ? objDocument.GetPalette(cellAttrInfo.icvLeft)
                                                                        : Color.FromArgb(((cellAttrInfo.icvLeft & 0x000000ff)),
                                                                                                ((cellAttrInfo.icvLeft & 0x0000ff00) >> 8),
                                                                                                ((cellAttrInfo.icvLeft & 0x00ff0000) >> 16))
                                                                      ));
                        }
                    }
                    if (cellAttrInfo.dgRight > 0)
                    {
                        rightBorder = new Border(GetLineStyle(cellAttrInfo.dgRight),
                                                              GetBorderWeight(cellAttrInfo.dgRight),
                                                              (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                         ? objDocument.GetPalette(cellAttrInfo.icvRight)
                                                                         : Color.FromArgb(((cellAttrInfo.icvRight & 0x000000ff)),
                                                                                                 ((cellAttrInfo.icvRight & 0x0000ff00) >> 8),
                                                                                                 ((cellAttrInfo.icvRight & 0x00ff0000) >> 16))
                                                                       ));
                    }
                    if (cellAttrInfo.dgDiag > 0)
                    {
                        // Diagonal flags: 0x1 sets the down diagonal and 0x2 the up one. 0x3 sets
                        // both to the same Border object.
                        switch (cellAttrInfo.grbitDiag)
                        {
                            case 0x1:
                                downBorder = new Border(GetLineStyle(cellAttrInfo.dgDiag),
                                                                 GetBorderWeight(cellAttrInfo.dgDiag),
                                                                 (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                          ? objDocument.GetPalette(cellAttrInfo.icvDiag)
                                                                          : Color.FromArgb(((cellAttrInfo.icvDiag & 0x000000ff)),
                                                                                                  ((cellAttrInfo.icvDiag & 0x0000ff00) >> 8),
                                                                                                  ((cellAttrInfo.icvDiag & 0x00ff0000) >> 16))
                                                                        ));
                                break;
                            case 0x2:
                                upBorder = new Border(GetLineStyle(cellAttrInfo.dgDiag),
                                                                 GetBorderWeight(cellAttrInfo.dgDiag),
                                                                 (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                          ? objDocument.GetPalette(cellAttrInfo.icvDiag)
                                                                          : Color.FromArgb(((cellAttrInfo.icvDiag & 0x000000ff)),
                                                                                                  ((cellAttrInfo.icvDiag & 0x0000ff00) >> 8),
                                                                                                  ((cellAttrInfo.icvDiag & 0x00ff0000) >> 16))
                                                                        ));
                                break;
                            case 0x3:
                                downBorder = upBorder = new Border(GetLineStyle(cellAttrInfo.dgDiag),
                                                                               GetBorderWeight(cellAttrInfo.dgDiag),
                                                                               (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                                                                     ? objDocument.GetPalette(cellAttrInfo.icvDiag)
                                                                                     : Color.FromArgb(((cellAttrInfo.icvDiag & 0x000000ff)),
                                                                                                             ((cellAttrInfo.icvDiag & 0x0000ff00) >> 8),
                                                                                                             ((cellAttrInfo.icvDiag & 0x00ff0000) >> 16))
                                                                                      ));
                                break;
                        }
                    }
                     //------------------------------
                     //BackColor
                     //------------------------------
                    int colspan = 1;
                    int rowspan = 1;
                    if (mergeRectArray != null)
                    {
                        Rectangle mergeRect = new Rectangle(cellData.start.X, cellData.start.Y, 0, 0);
                        int findIndex = mergeRectArray.BinarySearch(mergeRect, new RectangleComparer());
                        if (findIndex >= 0)
                        {
                            mergeRect = mergeRectArray[findIndex];
                            colspan = mergeRect.Width - mergeRect.X + 1;
                            rowspan = mergeRect.Height - mergeRect.Y + 1;
                        }
                    }
                    // Every cell with stored data gets a RangeInfo, even with no fill and no
                    // borders. The inner horizontal and vertical borders are null.
                    RangeInfoList.Add(new RangeInfo(cellData.start.X, cellData.start.Y, colspan, rowspan,
                                                                backBrush, leftBorder, topBorder, rightBorder,
                                                                bottomBorder, downBorder, upBorder, null, null));
                    //------------------------------
                    prevCellAttrInfo = cellAttrInfo;
                    hasPrevCell = true;

                    //Read VALUE
                    //------------------------------
                    if (length == 0)
                    {
                        //Merge Cell
                        if (mergeRectArray != null)
                        {
                            Rectangle mergeRect = new Rectangle(cellData.start.X, cellData.start.Y, 0, 0);
                            int findIndex = mergeRectArray.BinarySearch(mergeRect, new RectangleComparer());
                            if (findIndex >= 0)
                            {
                                mergeRect = mergeRectArray[findIndex];
                                CellInfoList.Add(new CellInfo(
                                         mergeRect.X, mergeRect.Y,
                                         mergeRect.Width - mergeRect.X + 1,
                                         mergeRect.Height - mergeRect.Y + 1,
                                         null));
                            }
                        }
                        continue;
                    }
                    Font font = null;
                    // The font colour is always computed. A Font object is made only for a nonzero
                    // font index, so index 0 leaves font null and drawData uses defaultFont.
                    VBReport.FontInfo fontInfo = objViewData.fontInfo[cellAttrInfo.ifnt];
                    Color fontColor = (objDocument.ExcelFileType == VBReport.ExcelFileType.Xls
                                           ? objDocument.GetPalette(fontInfo.fontColor)
                                           : Color.FromArgb(((fontInfo.fontColor & 0x000000ff)),
                                                                   ((fontInfo.fontColor & 0x0000ff00) >> 8),
                                                                   ((fontInfo.fontColor & 0x00ff0000) >> 16))
                                       );
                    if (cellAttrInfo.ifnt != 0)
                    {
                        FontStyle fontstyle = FontStyle.Regular;
                        // Style bits 0x01, 0x02 and 0x04 become bold, italic and strikeout. Other
                        // bits are ignored.
                        if ((fontInfo.fontStyle & 0x01) != 0)
                            fontstyle |= FontStyle.Bold;
                        if ((fontInfo.fontStyle & 0x02) != 0)
                            fontstyle |= FontStyle.Italic;
                        if ((fontInfo.fontStyle & 0x04) != 0)
                            fontstyle |= FontStyle.Strikeout;
                        font = new Font(fontInfo.fontName, fontInfo.fontPoint, fontstyle);
                    }
                    // i counts every cell in the view data, skipped ones included, so the pause
                    // happens at indices 0, 50, 100 and so on.
                    if (i % 50 == 0)
                        System.Threading.Thread.Sleep(1);
                    // Only the first text info is used as the cell's text.
                    int textInfoCount = objDocument.GetTextInfoCount();
                    VBReport.TextInfo[] textInfo = new VBReport.TextInfo[textInfoCount];
                    for (int n = 0; n < textInfoCount; n++)
                    {
                        textInfo[n] = new VBReport.TextInfo();
                    }
                    objDocument.ReadTextInfo(textInfo);
                    string text = textInfo[0].text;
                    // Backslashes are shown as the yen sign, and the type marker characters below
                    // are removed so only the display text is drawn.
                    text = text.Replace("\\", "¥");
                    if (text.IndexOf("\x04") >= 0)
                    {//NUM
                        text = text.Replace("\x04", "");
                    }
                    if (text.IndexOf("\x01") >= 0)
                    {//STR 
                        text = text.Replace("\x01", "");
                    }
                    if (text.IndexOf("\x02") >= 0)
                    {//ERR 
                        text = text.Replace("\x02", "");
                    }
                    if (text.IndexOf("\x03") >= 0)
                    {//BOOL
                        text = text.Replace("\x03", "");
                    }
                    if (text.IndexOf("\x0B") >= 0)
                    {//TIME
                        text = text.Replace("\x0B", "");
                    }
                    //VALUE
                    //------------------------------
                    colspan = rowspan = 1;
                    if (mergeRectArray != null)
                    {
                        Rectangle mergeRect = new Rectangle(cellData.start.X, cellData.start.Y, 0, 0);
                        int findIndex = mergeRectArray.BinarySearch(mergeRect, new RectangleComparer());
                        if (findIndex >= 0)
                        {
                            mergeRect = mergeRectArray[findIndex];
                            colspan = mergeRect.Width - mergeRect.X + 1;
                            rowspan = mergeRect.Height - mergeRect.Y + 1;
                        }
                    }
                    // Horizontal alignment depends on the cell type as well as the alignment code,
                    // for general alignment. Text wrapping is always off for loaded cells.
                    CellInfoList.Add(new CellInfo(cellData.start.X, cellData.start.Y, colspan, rowspan,
                                                  text, font, fontColor,
                                                      GetTextAlign(cellAttrInfo.alc, cellData.type), //ReadTextInfo(TextInfo::type) 
                                                      GetVerticalAlign(cellAttrInfo.alcV),
                                                      false, null)); //wrapText
                }//If
            }//For-Loop
            // ReflectLayout expands the copied sizes into position tables, computes the used range
            // from the new lists, clears the selection and repaints.
            objCoreComponent.CloseBook(false);
            ReflectLayout();
        }
        //------------------------------
        //VBReport : enum FontType - Font Line Style
        LineStyle GetLineStyle(short style)
        {
            // Only called with codes above 0 here, so the None case is not reached from
            // SetExcelGridView. Codes outside 0x0000 to 0x000D draw as continuous lines.
            switch (style)
            {
                case 0x0000: //xlLineStyleNone -4142
                    return LineStyle.LineStyleNone;
                case 0x0001: //xlContinuous - line
                    return LineStyle.Continuous;
                case 0x0002: //xlContinuous -
                    return LineStyle.Continuous;
                case 0x0003: //xlDash - line
                    return LineStyle.Dash;
                case 0x0004: //xlDot - line
                    return LineStyle.Dot;
                case 0x0005: //xlDouble     //xlContinuous line1 - Thick
                    return LineStyle.Continuous;
                case 0x0006: //xlDouble - line2
                    return LineStyle.Double;
                case 0x0007: //xlContinuous -
                    return LineStyle.Continuous;
                case 0x0008: //xlDash - line -Weight (Thin)
                    return LineStyle.Dash;
                case 0x0009: //xlDashDot - line
                    return LineStyle.DashDot;
                case 0x000A: //xlDashDot -  line  -Weight(Thin)
                    return LineStyle.DashDot;
                case 0x000B: //xlDashDotDot  //xlDashDot - line
                    return LineStyle.DashDotDot;
                case 0x000C: //xlDashDotDot -  line      - Weight(Thin)
                    return LineStyle.DashDotDot;
                case 0x000D: //xlSlantDashDot - line - Weight(Thin)
                    return LineStyle.SlantDashDot;
                default:
                    return LineStyle.Continuous;
            }
        }
        //VBReport : enum FontType - Font Line Style
        BorderWeight GetBorderWeight(short style)
        {
            // Gives three weights only. Any code not listed as Thin or Thick, including unknown
            // ones, is Hairline. The Border gets both this and GetLineStyle's result for the same
            // code.
            switch (style)
            {
                case 0x0001: //xlContinuous - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x0002: //xlContinuous - Regular   line1 - Thick
                    return BorderWeight.Thin;
                case 0x0003: //xlDash - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x0004: //xlDot - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x0005: //xlDouble - Thick  //xlContinuous line1 - Thick
                    return BorderWeight.Thick;
                case 0x0006: //xlDouble - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x0007: //xlContinuous - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x0008: //xlDash - Regular
                    return BorderWeight.Thin;
                case 0x0009: //xlDashDot - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x000A: //xlDashDot - Regular
                    return BorderWeight.Thin;
                case 0x000B: //xlDashDotDot //xlDashDot - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x000C: //xlDashDotDot - Bold(Hairline)
                    return BorderWeight.Hairline;
                case 0x000D: //xlSlantDashDot - Regular
                    return BorderWeight.Thin;
                case 0x0000: //xlLineStyleNone -4142
                default:
                    return BorderWeight.Hairline;
            }
        }
        //_---------------------------
        private HAlign GetTextAlign(int textAlign, int type)
        {
            // type is the cell's data type from the view data. General alignment puts types 0 and
            // 1 on the left and every other type on the right. Justify is returned here, but
            // DrawText has no case for it and centres it. Unknown codes give Left.
            switch (textAlign)
            {
                case 0x0: //xlGeneral
                    if (type <= 1)
                        return HAlign.Left; //NUM&logical = Right
                    else
                        return HAlign.Right;
                case 0x1: //xlLeft
                    return HAlign.Left;
                case 0x2: //xlCenter
                    return HAlign.Center;
                case 0x3: //xlRight
                    return HAlign.Right;
                case 0x4: //xlLeft = xlFill
                    return HAlign.Left;
                case 0x5: //xlJustify
                    return HAlign.Justify;
                case 0x6: //xlCenterAcrossSelection
                    return HAlign.Center;
                case 0x7: //xlDistributed
                    return HAlign.Distributed;
                default:
                    return HAlign.Left;
            }
        }
        //------------------------------
        private VAlign GetVerticalAlign(int verticalAlign)
        {
            // Justify and Distributed are returned as they are, but DrawText centres both
            // vertically. Unknown codes give Center.
            switch (verticalAlign)
            {
                case 0x0: //xlTop
                    return VAlign.Top;
                case 0x1: //xlCenter
                    return VAlign.Center;
                case 0x2: //xlBottom
                    return VAlign.Bottom;
                case 0x3: //xlJustify
                    return VAlign.Justify;
                case 0x4: //xlDistributed
                    return VAlign.Distributed;
                default:
                    return VAlign.Center;
            }
        }
        //region : CLR : COMPONENT
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here. The scrollbars are child controls in
            // Controls and are disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //*******************************************
        //Merge rectangle order : Y, then X
        //*******************************************
        public class RectangleComparer : IComparer<Rectangle> 
        { 
            /// <summary>
            /// Orders by row, then column, and ignores Width and Height. That lets a search
            /// rectangle with zero size find a merge by its start cell alone.
            /// </summary>
            public int Compare(Rectangle item1, Rectangle item2)
            {
                int result = item1.Y - item2.Y;
                if (result != 0) return result;
                return item1.X - item2.X;
            } 
        } 
        //region Component Designer generated code
        //SCROLL
        //------------------------------
        private VScrollBar vScrollBar;
        private HScrollBar hScrollBar;
        //INITIALIZE
        private void InitializeComponent()
        {
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.SuspendLayout();
            // 
            // vScrollBar
            // 
            this.vScrollBar.Location = new System.Drawing.Point(559, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 80);
            this.vScrollBar.TabIndex = 0;
            this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
            this.vScrollBar.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.AdvGrid_PreviewKeyDown);
            // 
            // hScrollBar
            // 
            this.hScrollBar.Location = new System.Drawing.Point(28, 424);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(157, 16);
            this.hScrollBar.TabIndex = 1;
            this.hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);
            this.hScrollBar.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.AdvGrid_PreviewKeyDown);
            // 
            // AdvGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hScrollBar);
            this.Controls.Add(this.vScrollBar);
            this.Name = "AdvGrid";
            this.Size = new System.Drawing.Size(576, 441);
            this.ClientSizeChanged += new System.EventHandler(this.AdvGrid_ClientSizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AdvGrid_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AdvGrid_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AdvGrid_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AdvGrid_MouseUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.AdvGrid_PreviewKeyDown);
            this.ResumeLayout(false);
        }
        //*******************************************
        //------------------------------
        public struct RECT
        {
            /// <summary>
            /// Four ints in left, top, right, bottom order, matching the Win32 RECT layout passed
            /// by reference to ScrollWindow.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        } //struct RECT {
        /// <summary>
        /// ScrollWindow shifts the window's pixels inside the scroll rectangle by cx and cy,
        /// limited to the clip rectangle, and invalidates the uncovered area. Its return value is
        /// not checked.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ScrollWindow(IntPtr hwnd, int cx, int cy, ref RECT rectScroll, ref RECT rectClip);
    }
}
