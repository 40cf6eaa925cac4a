/*
 * Checks scrolling and resizing on a grid docked in a shown 400 by 300 form, reading real screen
 * pixels and the grid's own VScrollBar and HScrollBar children. The constructor adds a red range
 * in row 41 and a last cell in row 60 so there is content to scroll, shows the form and pumps
 * messages so it is painted before each test; Dispose closes the form. Because pixels are copied
 * from the screen, the form has to stay visible and uncovered while a test runs.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace JalvoRia.ExcelGridView.Tests
{
    public class ScrollTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly TestGrid grid = new TestGrid();
        private readonly VScrollBar vScrollBar;
        private readonly HScrollBar hScrollBar;

        public ScrollTests()
        {
            form.ClientSize = new Size(400, 300);
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            // Row 41 is red; the last cell is in row 60.
            grid.RangeInfoList.Add(new RangeInfo(0, 40, 3, 1, new SolidBrush(Color.Red), null, null, null, null, null, null, null, null));
            grid.CellInfoList.Add(new CellInfo(0, 59, 1, 1, "last", null, Color.Black, null));
            grid.ReflectLayout();
            vScrollBar = grid.Controls.OfType<VScrollBar>().Single();
            hScrollBar = grid.Controls.OfType<HScrollBar>().Single();
            form.Show();
            Pump();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Processes window messages twenty times with 10 millisecond sleeps, so painting after a
        /// show, resize or scroll is done before pixels are read.
        /// </summary>
        static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Copies one pixel from the screen at a point given in grid coordinates, so it sees what
        /// was actually painted.
        /// </summary>
        Color ScreenPixel(Point point)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(grid.PointToScreen(point), Point.Empty, new Size(1, 1));
                return bitmap.GetPixel(0, 0);
            }
        }

        [Fact]
        public void ScrollsWithTheWheelAndTheBars()
        {
            Assert.Equal(Color.White.ToArgb(), ScreenPixel(TestGrid.At(0, 5)).ToArgb());

            // Two wheel notches of 120 each are expected to scroll down two rows.
            grid.Wheel(-240);
            Assert.Equal(2, vScrollBar.Value);

            vScrollBar.Value = 35;
            Pump();

            // Row 41 now shows where row 6 was.
            Assert.Equal(Color.Red.ToArgb(), ScreenPixel(TestGrid.At(0, 5)).ToArgb());
            // Scroll bar values are the first column and row shown, so the top-left cell becomes
            // D36.
            hScrollBar.Value = 3;
            grid.Down(TestGrid.At(0, 0));
            Assert.Equal(new Point(3, 35), grid.ActiveCellPoint);
        }

        [Fact]
        public void SelectingBeyondTheViewScrollsToTheCell()
        {
            grid.ActiveCellPoint = new Point(0, 40);
            int top = vScrollBar.Value;
            Assert.InRange(top, 30, 40);

            // Moving down from the scrolled-to row is expected to scroll by exactly one row.
            grid.Key(Keys.Down);
            Assert.Equal(top + 1, vScrollBar.Value);

            grid.ActiveCellPoint = new Point(8, 0);
            Assert.Equal(0, vScrollBar.Value);
            Assert.InRange(hScrollBar.Value, 1, 8);
        }

        [Fact]
        public void ResizingGrowsTheDataAreaAndTheRowNumbers()
        {
            // The point lies outside the 400 by 300 client area until the form grows.
            Point far = new Point(450, 350);
            grid.Down(far);
            Assert.Equal(new Point(-1, -1), grid.ActiveCellPoint);

            form.ClientSize = new Size(600, 450);
            Pump();
            grid.Down(far);
            Assert.NotEqual(new Point(-1, -1), grid.ActiveCellPoint);

            // With a thousand rows the row numbers take four digits and a wider column.
            grid.CellInfoList.Add(new CellInfo(0, 1000, 1, 1, "far", null, Color.Black, null));
            grid.ReflectLayout();
            // x 42 is inside column A while the row numbers have the default width, but not once
            // four-digit numbers widen that column.
            grid.Down(new Point(42, 40));
            Assert.Equal(new Point(-1, -1), grid.ActiveCellPoint);
        }
    }
}
