// Stand-in for the Gigasoft ProEssentials graph control Pego (Gigasoft.ProEssentials, a commercial library
// not served): a Windows Forms control that holds the data, titles, labels and annotations it is given and
// draws them plainly in OnPaint (titles, axes, Y grid, one polyline with markers per subset, point labels,
// legend, graph annotations), so that DrawToBitmap gives a real image of the chart.
// Only the members the SOLRELIO chart code uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    /// <summary>A sparse array indexed from 0, as the chart's property arrays are used.</summary>
    public class PeArray<T>
    {
        private readonly SortedDictionary<int, T> items = new SortedDictionary<int, T>();

        public T this[int index]
        {
            get { T value; return items.TryGetValue(index, out value) ? value : default(T); }
            set { items[index] = value; }
        }

        internal bool Has(int index) { return items.ContainsKey(index); }

        internal IEnumerable<int> Indexes { get { return items.Keys; } }
    }

    /// <summary>Y values by subset and point.</summary>
    public class PeDataArray
    {
        private readonly Dictionary<long, float> values = new Dictionary<long, float>();

        public float this[int subset, int point]
        {
            get { float value; return values.TryGetValue(((long)subset << 32) | (uint)point, out value) ? value : 0f; }
            set { values[((long)subset << 32) | (uint)point] = value; }
        }

        internal bool Has(int subset, int point) { return values.ContainsKey(((long)subset << 32) | (uint)point); }
    }

    public class PeDataProperties
    {
        public PeDataArray Y { get; } = new PeDataArray();
        public int Subsets { get; set; } = 1;
        public int Points { get; set; } = 1;
        public DataPrecision Precision { get; set; } = DataPrecision.FourDecimals;
        public bool SubsetByPoint { get; set; }
        public double NullDataValue { get; set; }
    }

    public class PeConfigureProperties
    {
        /// <summary>
        /// Both flags are only stored in this stub and nothing reads them, whereas the real control
        /// uses them to render and cache a bitmap image of the chart.
        /// </summary>
        public bool PrepareImages { get; set; }
        public bool CacheBmp { get; set; }
    }

    public class PeColorProperties
    {
        public Color TableForeground { get; set; } = Color.Black;
        /// <summary>
        /// QuickStyle is only stored here and changes nothing in OnPaint, whereas the real control
        /// applies the chosen colour and border scheme.
        /// </summary>
        public QuickStyle QuickStyle { get; set; }
        public bool BitmapGradientMode { get; set; }
        public Color Text { get; set; } = Color.Black;
    }

    public class PePlotAllowProperties
    {
        public bool Ribbon { get; set; }
    }

    public class PePlotOptionProperties
    {
        public bool NullDataGaps { get; set; } = true;
    }

    public class PePlotProperties
    {
        /// <summary>
        /// The plotting method is never read in this stub, so every subset is drawn as a polyline
        /// with markers; with the real control, the Point method plots markers alone, without
        /// connecting lines.
        /// </summary>
        public PeArray<GraphPlottingMethods> Methods { get; } = new PeArray<GraphPlottingMethods>();
        /// <summary>
        /// DataShadows, and Allow.Ribbon below, are only stored in this stub, whereas the real
        /// control uses them to draw shadowed or ribbon-style data.
        /// </summary>
        public DataShadows DataShadows { get; set; }
        public PointSize PointSize { get; set; }
        public PeArray<PointType> SubsetPointTypes { get; } = new PeArray<PointType>();
        public PeArray<Color> SubsetColors { get; } = new PeArray<Color>();
        public PePlotAllowProperties Allow { get; } = new PePlotAllowProperties();
        public PePlotOptionProperties Option { get; } = new PePlotOptionProperties();
    }

    public class PeFontItem
    {
        public bool Bold { get; set; }
    }

    public class PeFontProperties
    {
        public PeFontItem Label { get; } = new PeFontItem();
        public PeFontItem MainTitle { get; } = new PeFontItem();
        public PeFontItem SubTitle { get; } = new PeFontItem();
        /// <summary>Annotation text size in percent of the normal size.</summary>
        public int GraphAnnotationTextSize { get; set; } = 100;
    }

    public class PeGridConfigureProperties
    {
        public int AltFreqThreshold { get; set; }
        public ManualScaleControl ManualScaleControlY { get; set; }
        public double ManualMinY { get; set; }
        public double ManualMaxY { get; set; }
    }

    public class PeGridProperties
    {
        public PeGridConfigureProperties Configure { get; } = new PeGridConfigureProperties();
        public GridStyle Style { get; set; }
        public GridLineControl LineControl { get; set; }
        public ForceVerticalPoints ForceVerticalPoints { get; set; }
    }

    public class PeScrollbarProperties
    {
        public int HorzScrollPos { get; set; }
        public int PointsToGraph { get; set; }
        public PointsToGraphInit PointsToGraphInit { get; set; }
    }

    public class PeUserInterfaceAllowProperties
    {
        public bool Maximization { get; set; }
        public bool FocalRect { get; set; }
        public AllowZooming Zooming { get; set; }
        public ZoomStyle ZoomStyle { get; set; }
    }

    public class PeMenuProperties
    {
        public bool AnnotationControl { get; set; }
    }

    public class PeCursorProperties
    {
        public bool PromptTracking { get; set; }
        public CursorPromptStyle PromptStyle { get; set; }
        public bool MouseCursorControl { get; set; }
    }

    public class PeHotSpotProperties
    {
        public bool Data { get; set; }
    }

    /// <summary>
    /// Every setting in this group is only stored, because this stub handles no mouse or keyboard
    /// input and always draws all points; the real control uses these settings for scrolling,
    /// zooming, cursor prompts, menus and hot spots.
    /// </summary>
    public class PeUserInterfaceProperties
    {
        public PeScrollbarProperties Scrollbar { get; } = new PeScrollbarProperties();
        public PeUserInterfaceAllowProperties Allow { get; } = new PeUserInterfaceAllowProperties();
        public PeMenuProperties Menu { get; } = new PeMenuProperties();
        public PeCursorProperties Cursor { get; } = new PeCursorProperties();
        public PeHotSpotProperties HotSpot { get; } = new PeHotSpotProperties();
    }

    public class PeLegendProperties
    {
        /// <summary>
        /// SubsetsToLegend is never read in this stub, where the legend lists each subset that has
        /// a label; the real control uses this array to choose which subsets the legend shows.
        /// </summary>
        public PeArray<int> SubsetsToLegend { get; } = new PeArray<int>();
        public bool SimpleLine { get; set; }
        public bool SimplePoint { get; set; }
        public LegendStyle Style { get; set; }
    }

    public class PeStringProperties
    {
        public PeArray<string> PointLabels { get; } = new PeArray<string>();
        public string MainTitle { get; set; }
        public string SubTitle { get; set; }
        public string XAxisLabel { get; set; }
        public string YAxisLabel { get; set; }
        public PeArray<string> SubsetLabels { get; } = new PeArray<string>();
    }

    /// <summary>Graph annotations: one entry per index, placed at (X, Y) in data units.</summary>
    public class PeGraphAnnotationProperties
    {
        public PeArray<double> X { get; } = new PeArray<double>();
        public PeArray<double> Y { get; } = new PeArray<double>();
        /// <summary>
        /// Type is never read in this stub, which draws every annotation as a small square with its
        /// text, whereas the real control picks the annotation's symbol or line from it.
        /// </summary>
        public PeArray<int> Type { get; } = new PeArray<int>();
        public PeArray<Color> Color { get; } = new PeArray<Color>();
        public PeArray<string> Text { get; } = new PeArray<string>();
    }

    public class PeAnnotationProperties
    {
        public bool InFront { get; set; }
        public bool Show { get; set; }
        public PeGraphAnnotationProperties Graph { get; } = new PeGraphAnnotationProperties();
    }

    public class Pego : Control
    {
        public PeDataProperties PeData { get; } = new PeDataProperties();
        public PeConfigureProperties PeConfigure { get; } = new PeConfigureProperties();
        public PeColorProperties PeColor { get; } = new PeColorProperties();
        public PePlotProperties PePlot { get; } = new PePlotProperties();
        public PeFontProperties PeFont { get; } = new PeFontProperties();
        public PeGridProperties PeGrid { get; } = new PeGridProperties();
        public PeUserInterfaceProperties PeUserInterface { get; } = new PeUserInterfaceProperties();
        public PeLegendProperties PeLegend { get; } = new PeLegendProperties();
        public PeStringProperties PeString { get; } = new PeStringProperties();
        public PeAnnotationProperties PeAnnotation { get; } = new PeAnnotationProperties();

        public Pego()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Width = 600;
            Height = 400;
        }

        private bool IsNull(int subset, int point)
        {
            return !PeData.Y.Has(subset, point) || (PeData.NullDataValue != 0 && PeData.Y[subset, point] == PeData.NullDataValue);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(BackColor);

            Color textColor = PeColor.Text;
            using (Font normal = new Font(FontFamily.GenericSansSerif, 8.5f, PeFont.Label.Bold ? FontStyle.Bold : FontStyle.Regular))
            using (Font mainTitle = new Font(FontFamily.GenericSansSerif, 12f, PeFont.MainTitle.Bold ? FontStyle.Bold : FontStyle.Regular))
            using (Font subTitle = new Font(FontFamily.GenericSansSerif, 9.5f, PeFont.SubTitle.Bold ? FontStyle.Bold : FontStyle.Regular))
            using (Font annotation = new Font(FontFamily.GenericSansSerif, Math.Max(4f, 8.5f * PeFont.GraphAnnotationTextSize / 100f)))
            using (Brush textBrush = new SolidBrush(textColor))
            using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
            {
                // Titles
                float top = 6;
                if (!string.IsNullOrEmpty(PeString.MainTitle))
                {
                    g.DrawString(PeString.MainTitle, mainTitle, textBrush, new RectangleF(0, top, Width, mainTitle.Height + 2), center);
                    top += mainTitle.Height + 2;
                }
                if (!string.IsNullOrEmpty(PeString.SubTitle))
                {
                    SizeF size = g.MeasureString(PeString.SubTitle, subTitle, Width - 20);
                    g.DrawString(PeString.SubTitle, subTitle, textBrush, new RectangleF(10, top, Width - 20, size.Height + 2), center);
                    top += size.Height + 2;
                }

                // Legend (one line) at the bottom
                var legend = Enumerable.Range(0, PeData.Subsets).Where(s => PeString.SubsetLabels.Has(s)).ToList();
                float legendHeight = legend.Count > 0 ? normal.Height + 8 : 0;

                // Plot area
                int decimals = Math.Max(0, (int)PeData.Precision);
                float left = 70, right = Width - 20, bottom = Height - 40 - legendHeight - (string.IsNullOrEmpty(PeString.XAxisLabel) ? 0 : normal.Height);
                top += 10;
                if (right <= left || bottom <= top) return;
                RectangleF plot = new RectangleF(left, top, right - left, bottom - top);

                double minY, maxY;
                if (PeGrid.Configure.ManualScaleControlY == ManualScaleControl.MinMax)
                {
                    minY = PeGrid.Configure.ManualMinY;
                    maxY = PeGrid.Configure.ManualMaxY;
                }
                else
                {
                    var ys = new List<double>();
                    for (int s = 0; s < PeData.Subsets; s++)
                        for (int p = 0; p < PeData.Points; p++)
                            if (!IsNull(s, p)) ys.Add(PeData.Y[s, p]);
                    minY = ys.Count > 0 ? ys.Min() : 0;
                    maxY = ys.Count > 0 ? ys.Max() : 1;
                }
                if (maxY <= minY) maxY = minY + 1;

                // Points are drawn at x = 1 .. Points; the X axis runs from 0 to Points + 1.
                double minX = 0, maxX = Math.Max(1, PeData.Points) + 1;
                Func<double, float> px = x => (float)(plot.Left + (x - minX) / (maxX - minX) * plot.Width);
                Func<double, float> py = y => (float)(plot.Bottom - (y - minY) / (maxY - minY) * plot.Height);

                // Y grid and axis labels
                using (Pen gridPen = new Pen(Color.LightGray) { DashStyle = PeGrid.Style == GridStyle.Dash ? System.Drawing.Drawing2D.DashStyle.Dash : System.Drawing.Drawing2D.DashStyle.Solid })
                using (StringFormat rightAlign = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
                {
                    const int ticks = 8;
                    for (int i = 0; i <= ticks; i++)
                    {
                        double y = minY + (maxY - minY) * i / ticks;
                        float yy = py(y);
                        if (PeGrid.LineControl == GridLineControl.Both && i > 0 && i < ticks)
                            g.DrawLine(gridPen, plot.Left, yy, plot.Right, yy);
                        g.DrawString(y.ToString("F" + Math.Min(decimals, 2), CultureInfo.CurrentCulture), normal, textBrush, new RectangleF(0, yy - normal.Height, left - 6, normal.Height * 2), rightAlign);
                    }
                }

                // Annotations behind the data unless InFront
                if (PeAnnotation.Show && !PeAnnotation.InFront)
                    DrawAnnotations(g, annotation, px, py, plot);

                // Axes
                using (Pen axisPen = new Pen(Color.Black))
                {
                    g.DrawRectangle(axisPen, plot.X, plot.Y, plot.Width, plot.Height);
                }

                // Point labels under the X axis
                for (int p = 0; p < PeData.Points; p++)
                {
                    string label = PeString.PointLabels.Has(p) ? PeString.PointLabels[p] : (p + 1).ToString(CultureInfo.CurrentCulture);
                    float x = px(p + 1);
                    g.DrawLine(Pens.Black, x, plot.Bottom, x, plot.Bottom + 3);
                    g.DrawString(label, normal, textBrush, new RectangleF(x - 30, plot.Bottom + 4, 60, normal.Height + 2), center);
                }

                // Axis titles
                if (!string.IsNullOrEmpty(PeString.XAxisLabel))
                    g.DrawString(PeString.XAxisLabel, normal, textBrush, new RectangleF(plot.Left, plot.Bottom + normal.Height + 8, plot.Width, normal.Height + 2), center);
                if (!string.IsNullOrEmpty(PeString.YAxisLabel))
                {
                    var state = g.Save();
                    g.TranslateTransform(4, plot.Top + plot.Height / 2);
                    g.RotateTransform(-90);
                    g.DrawString(PeString.YAxisLabel, normal, textBrush, new RectangleF(-plot.Height / 2, 0, plot.Height, normal.Height + 2), center);
                    g.Restore(state);
                }

                // One polyline with markers per subset; null data values break the line when NullDataGaps is set.
                var clip = g.Clip;
                g.SetClip(plot);
                for (int s = 0; s < PeData.Subsets; s++)
                {
                    Color color = PePlot.SubsetColors.Has(s) ? PePlot.SubsetColors[s] : DefaultColor(s);
                    using (Pen pen = new Pen(color, 1.5f))
                    using (Brush brush = new SolidBrush(color))
                    {
                        var run = new List<PointF>();
                        for (int p = 0; p < PeData.Points; p++)
                        {
                            if (IsNull(s, p))
                            {
                                if (PePlot.Option.NullDataGaps) { DrawRun(g, pen, run); run.Clear(); }
                                continue;
                            }
                            var pt = new PointF(px(p + 1), py(PeData.Y[s, p]));
                            run.Add(pt);
                            DrawMarker(g, pen, brush, PePlot.SubsetPointTypes[s], pt, PePlot.PointSize == PointSize.Large ? 5f : 3f);
                        }
                        DrawRun(g, pen, run);
                    }
                }
                g.Clip = clip;

                if (PeAnnotation.Show && PeAnnotation.InFront)
                    DrawAnnotations(g, annotation, px, py, plot);

                // Legend
                if (legend.Count > 0)
                {
                    float x = plot.Left, y = Height - legendHeight;
                    foreach (int s in legend)
                    {
                        Color color = PePlot.SubsetColors.Has(s) ? PePlot.SubsetColors[s] : DefaultColor(s);
                        using (Pen pen = new Pen(color, 1.5f))
                        using (Brush brush = new SolidBrush(color))
                        {
                            g.DrawLine(pen, x, y + normal.Height / 2, x + 16, y + normal.Height / 2);
                            DrawMarker(g, pen, brush, PePlot.SubsetPointTypes[s], new PointF(x + 8, y + normal.Height / 2), 4f);
                        }
                        string text = PeString.SubsetLabels[s] ?? string.Empty;
                        g.DrawString(text, normal, textBrush, x + 20, y);
                        x += 20 + g.MeasureString(text, normal).Width + 12;
                    }
                }
            }
        }

        private void DrawAnnotations(Graphics g, Font font, Func<double, float> px, Func<double, float> py, RectangleF plot)
        {
            foreach (int i in PeAnnotation.Graph.X.Indexes.ToList())
            {
                if (!PeAnnotation.Graph.Y.Has(i)) continue;
                float x = px(PeAnnotation.Graph.X[i]), y = py(PeAnnotation.Graph.Y[i]);
                if (!plot.Contains(x, y)) continue;
                Color color = PeAnnotation.Graph.Color.Has(i) ? PeAnnotation.Graph.Color[i] : Color.Black;
                using (Brush brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, x - 1, y - 1, 2, 2);
                    string text = PeAnnotation.Graph.Text[i];
                    if (!string.IsNullOrEmpty(text))
                        g.DrawString(text, font, brush, x + 3, y - font.Height - 1);
                }
            }
        }

        private static void DrawRun(Graphics g, Pen pen, List<PointF> run)
        {
            if (run.Count > 1) g.DrawLines(pen, run.ToArray());
        }

        private static void DrawMarker(Graphics g, Pen pen, Brush brush, PointType type, PointF c, float r)
        {
            switch (type)
            {
                case PointType.UpTriangle:
                case PointType.UpTriangleSolid:
                    var tri = new[] { new PointF(c.X, c.Y - r), new PointF(c.X + r, c.Y + r), new PointF(c.X - r, c.Y + r) };
                    if (type == PointType.UpTriangleSolid) g.FillPolygon(brush, tri); else g.DrawPolygon(pen, tri);
                    break;
                default:
                    if (type == PointType.SquareSolid) g.FillRectangle(brush, c.X - r, c.Y - r, 2 * r, 2 * r);
                    else g.DrawRectangle(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
                    break;
            }
        }

        private static Color DefaultColor(int subset)
        {
            Color[] colors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple };
            return colors[subset % colors.Length];
        }
    }
}
