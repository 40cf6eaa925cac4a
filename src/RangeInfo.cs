/*
 * Describes a rectangular block of cells to decorate: its starting column and row, its width and
 * height, a background brush, and eight Border objects stored as given. Only the full constructor
 * guards the size, while the parameterless constructor and the setters accept any values.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.ExcelGridView
{
    public class RangeInfo
    {
        private int column;
        private int row;
        /// <summary>
        /// The full constructor forces these to at least 1, but they are 0 after the parameterless
        /// constructor until set.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// The brush reference is stored as passed, so the caller's own brush object is the one
        /// kept.
        /// </summary>
        private Brush backBrush;
        /// <summary>
        /// Any of the eight borders may be null, and a Border built with LineStyleNone has a null
        /// DrawPen, so both need checking before drawing.
        /// </summary>
        private Border leftBorder;
        private Border topBorder;
        private Border rightBorder;
        private Border bottomBorder;
        private Border downBorder;
        private Border upBorder;
        private Border horizontalBorder;
        private Border verticalBorder;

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

        public Brush BackBrush
        {
            get { return backBrush; }
            set { backBrush = value; }
        }

        public Border LeftBorder
        {
            get { return leftBorder; }
            set { leftBorder = value; }
        }

        public Border TopBorder
        {
            get { return topBorder; }
            set { topBorder= value; }
        }

        public Border RightBorder
        {
            get { return rightBorder; }
            set { rightBorder = value; }
        }

        public Border BottomBorder
        {
            get { return bottomBorder; }
            set { bottomBorder = value; }
        }

        public Border DownBorder
        {
            get { return downBorder; }
            set { downBorder = value; }
        }

        public Border UpBorder
        {
            get { return upBorder; }
            set { upBorder = value; }
        }

        public Border HorizontalBorder
        {
            get { return horizontalBorder; }
            set { horizontalBorder = value; }
        }

        public Border VerticalBorder
        {
            get { return verticalBorder; }
            set { verticalBorder = value; }
        }

        /// <summary>
        /// Leaves every field at its default: position and size are 0, and the brush and all
        /// borders are null.
        /// </summary>
        public RangeInfo()
        {
        }

        public RangeInfo(int column,int row,int width,int height,Brush backBrush,Border leftBorder,Border topBorder,Border rightBorder,Border bottomBorder,Border downBorder,Border upBorder,Border horizontalBorder,Border verticalBorder)
        {
            this.column = column;
            this.row = row;
            // Raises any size below 1 to 1, so a width of 0 or -3 becomes 1 while a width of 4
            // stays 4.
            this.width = width < 1 ? 1 : width;
            this.height = height < 1? 1 : height;
            this.backBrush = backBrush;

            this.leftBorder = leftBorder;
            this.topBorder = topBorder;
            this.rightBorder = rightBorder;
            this.bottomBorder = bottomBorder;
            this.downBorder = downBorder;
            this.upBorder = upBorder;
            this.horizontalBorder = horizontalBorder;
            this.verticalBorder = verticalBorder;
        }
    }
}
