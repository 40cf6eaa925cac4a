/*
 * Turns a line style, weight and color into a System.Drawing Pen. The pen is built once in the
 * constructor and is exposed through DrawPen to whoever draws the line.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.ExcelGridView
{
    public class Border
    {
        private LineStyle lineStyle;
        private BorderWeight borderWeight;
        private Color borderColor;

        /// <summary>
        /// Only the constructor builds this pen. It is null when the style is LineStyleNone, so
        /// callers must check it before drawing.
        /// </summary>
        Pen drawPen;

        /// <summary>
        /// The three setters only store the new value. DrawPen keeps the pen the constructor built
        /// from the values it was given.
        /// </summary>
        public LineStyle LineStyle
        {
            get { return lineStyle; }
            set { lineStyle = value; }
        }

        public BorderWeight BorderWeight
        {
            get { return borderWeight; }
            set { borderWeight = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        public Pen DrawPen
        {
            get { return drawPen; }
        }

        public Border(LineStyle lineStyle, BorderWeight borderWeight, Color borderColor)
        {
            this.lineStyle = lineStyle;
            this.borderWeight = borderWeight;
            this.borderColor = borderColor;

            // The default of 2 covers any weight not matched below, giving the same width as Thin.
            // Hairline through Thick map to widths 1 through 4, so Medium, for example, gives a
            // pen 3 units wide.
            int w = 2;
            switch (borderWeight)
            {
                case BorderWeight.Hairline:
                    w = 1;
                    break;
                case BorderWeight.Thin:
                    w = 2;
                    break;
                case BorderWeight.Medium:
                    w = 3;
                    break;
                case BorderWeight.Thick:
                    w = 4;
                    break;
            }
            drawPen = new Pen(borderColor,w);
            // Continuous, Double and SlantDashDot set nothing here, so they keep the pen's default
            // solid dash style.
            switch(lineStyle)
            {
                case LineStyle.Continuous:
                    
                    break;
                case LineStyle.Dash:
                    drawPen.DashStyle = DashStyle.Dash;
                    break;
                case LineStyle.DashDot:
                    drawPen.DashStyle = DashStyle.DashDot;
                    break;
                case LineStyle.DashDotDot:
                    drawPen.DashStyle = DashStyle.DashDotDot;
                    break;
                case LineStyle.Dot:
                    drawPen.DashStyle = DashStyle.Dot;
                    break;
                case LineStyle.Double:
                    
                    break;
                // The pen is released and dropped rather than kept unused, which is why DrawPen
                // can be null.
                case LineStyle.LineStyleNone:
                    drawPen.Dispose();
                    drawPen = null;
                    break;
                case LineStyle.SlantDashDot:
                    
                    break;
            }

        }
    }
}
