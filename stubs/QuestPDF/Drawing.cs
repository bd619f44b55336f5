// Stand-in for the QuestPDF library (not served here): draws through PDFsharp, with only the members ReportGenerator calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing
{
    // Every family name maps to Debian's DejaVu Sans (package fonts-dejavu-core).
    class DejaVu : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo("DejaVuSans" + (bold ? "-Bold" : ""));
        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }

    // Render state of the document being generated.
    static class Ctx
    {
        internal static XGraphics G;
        internal static readonly XGraphics M;
        internal static TextStyle Style = TextStyle.Default;
        internal static int Page, Total, Align;
        internal static bool Any; // something of the content is already on this page

        static Ctx()
        {
            GlobalFontSettings.FontResolver = new DejaVu();
            M = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        internal static double K(Unit u) => u == Unit.Centimetre ? 28.3465 : u == Unit.Millimetre ? 2.83465 : 1;
        internal static XColor Col(string hex) => XColor.FromArgb(unchecked((int)0xFF000000) | Convert.ToInt32(hex.TrimStart('#'), 16));
    }

    abstract class El
    {
        public abstract double Height(double w);
        public virtual void Paint(double x, double y, double w, double h) { }

        // Draws as much as fits into height h and tells whether all is drawn. An element that
        // cannot break goes to the next page whole, unless it is the first thing on the page.
        public virtual bool Draw(double x, double y, double w, double h, out double used)
        {
            used = Height(w);
            // A too-tall element that is first on its page is still drawn and runs past the space
            // below it, whereas QuestPDF throws a layout exception for content that can never fit.
            if (used > h + 0.01 && Ctx.Any) { used = 0; return false; }
            Paint(x, y, w, used);
            Ctx.Any = true;
            return true;
        }
    }

    class Slot : El, IContainer
    {
        public El Child;
        public override double Height(double w) => Child?.Height(w) ?? 0;
        public override void Paint(double x, double y, double w, double h) => Child?.Paint(x, y, w, h);
    }

    // A slot whose content may break over pages.
    class Flow : Slot
    {
        public override bool Draw(double x, double y, double w, double h, out double used)
        {
            used = 0;
            return Child == null || Child.Draw(x, y, w, h, out used);
        }
    }

    class CellSlot : Slot, ITableCellContainer { public int Span = 1; }

    class Once : Slot
    {
        /// <summary>
        /// Page counts pages of the whole document, so this content shows only on the document's
        /// very first page. QuestPDF's ShowOnce shows it on the first page where the container is
        /// laid out, such as the first page of a later section.
        /// </summary>
        public override double Height(double w) => Ctx.Page == 1 ? base.Height(w) : 0;
        public override void Paint(double x, double y, double w, double h) { if (Ctx.Page == 1) base.Paint(x, y, w, h); }
    }

    class AlignSlot : Slot
    {
        public int A;
        public override void Paint(double x, double y, double w, double h)
        {
            int old = Ctx.Align;
            Ctx.Align = A;
            base.Paint(x, y, w, h);
            Ctx.Align = old;
        }
    }

    class Pad : Flow
    {
        public double Top, Right, Bottom;
        public override double Height(double w) => Top + Bottom + base.Height(w - Right);
        public override void Paint(double x, double y, double w, double h) => base.Paint(x, y + Top, w - Right, h - Top - Bottom);
        public override bool Draw(double x, double y, double w, double h, out double used)
        {
            bool done = base.Draw(x, y + Top, w - Right, h - Top - Bottom, out used);
            used += Top + Bottom;
            return done;
        }
    }

    class Border : Slot
    {
        public double W;
        public string Ink = "#000000";
        public override void Paint(double x, double y, double w, double h)
        {
            base.Paint(x, y, w, h);
            Ctx.G.DrawLine(new XPen(Ctx.Col(Ink), W), x, y + h - W / 2, x + w, y + h - W / 2);
        }
    }

    class TextEl : El
    {
        readonly TextDescriptor d;
        public TextEl(TextDescriptor d) { this.d = d; }

        XFont Font() => new XFont("DejaVu Sans", d.St.Size ?? Ctx.Style.Size ?? 12,
            d.St.Heavy || Ctx.Style.Heavy ? XFontStyleEx.Bold : XFontStyleEx.Regular);

        // Greedy wrap: as many characters as fit, cut back to the last space if there is one.
        List<string> Lines(double w, XFont f)
        {
            var lines = new List<string>();
            foreach (var para in string.Concat(d.Parts.Select(p => p())).Replace("\r", "").Split('\n'))
            {
                var s = para;
                do
                {
                    int n = 1;
                    while (n < s.Length && Ctx.M.MeasureString(s.Substring(0, n + 1), f).Width <= w) n++;
                    int sp = n < s.Length ? s.LastIndexOf(' ', n) : -1;
                    if (sp > 0) n = sp;
                    lines.Add(s.Substring(0, Math.Min(n, s.Length)));
                    s = s.Substring(Math.Min(n, s.Length)).TrimStart();
                } while (s.Length > 0);
            }
            return lines;
        }

        /// <summary>
        /// Text keeps the base Draw, so a paragraph taller than the space left moves whole to the
        /// next page instead of splitting between lines as QuestPDF text does.
        /// </summary>
        public override double Height(double w) { var f = Font(); return Lines(w, f).Count * f.GetHeight(); }

        public override void Paint(double x, double y, double w, double h)
        {
            var f = Font();
            int a = d.Align ?? Ctx.Align;
            foreach (var line in Lines(w, f))
            {
                double tw = Ctx.M.MeasureString(line, f).Width;
                Ctx.G.DrawString(line, f, XBrushes.Black, new XRect(x + (w - tw) * a / 2, y, tw, f.GetHeight()), XStringFormats.TopLeft);
                y += f.GetHeight();
            }
        }
    }

    class ImgEl : El
    {
        readonly XImage img;
        public ImgEl(XImage img) { this.img = img; }
        public override double Height(double w) => w * img.PointHeight / img.PointWidth;
        public override void Paint(double x, double y, double w, double h) => Ctx.G.DrawImage(img, x, y, w, Height(w));
    }

    class ColumnEl : El
    {
        readonly ColumnDescriptor d;
        int next; // first item not yet drawn
        public ColumnEl(ColumnDescriptor d) { this.d = d; }

        public override double Height(double w) => d.Items.Sum(i => i.Height(w)) + d.S * Math.Max(0, d.Items.Count - 1);
        public override void Paint(double x, double y, double w, double h) => Draw(x, y, w, double.MaxValue, out _);

        public override bool Draw(double x, double y, double w, double h, out double used)
        {
            used = 0;
            for (int first = next; next < d.Items.Count; next++)
            {
                if (next > first) used += d.S;
                bool done = d.Items[next].Draw(x, y + used, w, h - used, out double u);
                used += u;
                if (!done) return false;
            }
            next = 0;
            return true;
        }
    }

    class RowEl : El
    {
        readonly RowDescriptor d;
        public RowEl(RowDescriptor d) { this.d = d; }

        IEnumerable<(Slot Box, double W)> Items(double w)
        {
            double free = w - d.S * (d.Items.Count - 1), sum = d.Items.Sum(i => i.Weight);
            return d.Items.Select(i => (i.Box, free * i.Weight / sum));
        }

        /// <summary>
        /// Rows also keep the base Draw and never split over pages, unlike QuestPDF's Row, whose
        /// items can continue on the next page.
        /// </summary>
        public override double Height(double w) => Items(w).Select(i => i.Box.Height(i.W)).DefaultIfEmpty().Max();
        public override void Paint(double x, double y, double w, double h)
        {
            foreach (var i in Items(w)) { i.Box.Paint(x, y, i.W, h); x += i.W + d.S; }
        }
    }

    // Cells fill the columns row by row; the header rows are repeated on each page, and the
    // table breaks between rows. Each cell is stretched to the height of its row.
    class TableEl : El
    {
        readonly TableDescriptor d;
        int next; // first body row not yet drawn
        public TableEl(TableDescriptor d) { this.d = d; }

        double[] Widths(double w)
        {
            var cols = d.Cols.Cols;
            double rel = cols.Sum(c => c.Relative), free = w - cols.Sum(c => c.Fixed);
            return cols.Select(c => c.Fixed + (rel > 0 ? free * c.Relative / rel : 0)).ToArray();
        }

        List<List<(CellSlot Cell, int Col)>> Rows(List<CellSlot> cells)
        {
            var rows = new List<List<(CellSlot, int)>>();
            int n = d.Cols.Cols.Count, col = n;
            foreach (var c in cells)
            {
                if (col + c.Span > n) { rows.Add(new List<(CellSlot, int)>()); col = 0; }
                rows[rows.Count - 1].Add((c, col));
                col += c.Span;
            }
            return rows;
        }

        static double CellW(double[] ws, (CellSlot Cell, int Col) c) => ws.Skip(c.Col).Take(c.Cell.Span).Sum();
        static double RowH(List<(CellSlot Cell, int Col)> r, double[] ws) => r.Max(c => c.Cell.Height(CellW(ws, c)));
        static void PaintRow(List<(CellSlot Cell, int Col)> r, double[] ws, double x, double y, double h)
        {
            foreach (var c in r) c.Cell.Paint(x + ws.Take(c.Col).Sum(), y, CellW(ws, c), h);
        }

        public override double Height(double w)
        {
            var ws = Widths(w);
            return Rows(d.Head.Cells).Concat(Rows(d.Cells)).Sum(r => RowH(r, ws));
        }

        public override void Paint(double x, double y, double w, double h) => Draw(x, y, w, double.MaxValue, out _);

        public override bool Draw(double x, double y, double w, double h, out double used)
        {
            var ws = Widths(w);
            var head = Rows(d.Head.Cells);
            var body = Rows(d.Cells);
            var headH = head.Select(r => RowH(r, ws)).ToArray();
            used = 0;
            if (Ctx.Any && next < body.Count && headH.Sum() + RowH(body[next], ws) > h + 0.01) return false;
            for (int i = 0; i < head.Count; i++) { PaintRow(head[i], ws, x, y + used, headH[i]); used += headH[i]; }
            for (int first = next; next < body.Count; next++)
            {
                double rh = RowH(body[next], ws);
                if (next > first && used + rh > h + 0.01) return false;
                PaintRow(body[next], ws, x, y + used, rh);
                used += rh;
            }
            Ctx.Any = true;
            next = 0;
            return true;
        }
    }
}
