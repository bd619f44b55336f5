// Stand-in for the QuestPDF library (not served here): draws through PDFsharp, with only the members ReportGenerator calls.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        public static LicenseType License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }
    /// <summary>
    /// Only these three units exist here; QuestPDF's Unit also offers Inch and other units.
    /// </summary>
    public enum Unit { Point, Centimetre, Millimetre }
    public interface IContainer { }
    public interface ITableCellContainer : IContainer { }
    public interface IDocumentContainer { void Page(Action<Fluent.PageDescriptor> handler); }

    public class TextStyle
    {
        internal float? Size;
        internal bool Heavy;
        public static readonly TextStyle Default = new TextStyle();
        public TextStyle FontSize(float value) => new TextStyle { Size = value, Heavy = Heavy };
        /// <summary>
        /// SemiBold and Bold both set one flag that selects the bold face, whereas QuestPDF gives
        /// them different weights, 600 and 700.
        /// </summary>
        public TextStyle SemiBold() => new TextStyle { Size = Size, Heavy = true };
        public TextStyle Bold() => SemiBold();
    }
}

namespace QuestPDF.Helpers
{
    public class PageSize { internal double W, H; }
    public static class PageSizes { public static readonly PageSize A4 = new PageSize { W = 595.4, H = 842 }; }

    public static class Colors
    {
        public const string White = "#FFFFFF";
        public static class Grey { public const string Lighten2 = "#EEEEEE"; }
    }
}

namespace QuestPDF.Fluent
{
    public class Document : IDocumentContainer
    {
        readonly List<PageDescriptor> pages = new List<PageDescriptor>();

        public static Document Create(Action<IDocumentContainer> handler) { var d = new Document(); handler(d); return d; }

        void IDocumentContainer.Page(Action<PageDescriptor> handler) { var p = new PageDescriptor(); handler(p); pages.Add(p); }

        // Pass 1 lays the content out page by page; pass 2 draws the footers once the page count is known.
        public void GeneratePdf(string filePath)
        {
            var pdf = new PdfDocument();
            var laid = new List<(PdfPage Page, PageDescriptor D)>();
            foreach (var d in pages)
            {
                Ctx.Style = d.Style;
                double w = d.Sz.W - 2 * d.M, fh = d.F.Height(w);
                for (bool done = false; !done;)
                {
                    var page = pdf.AddPage();
                    page.Width = XUnit.FromPoint(d.Sz.W);
                    page.Height = XUnit.FromPoint(d.Sz.H);
                    laid.Add((page, d));
                    Ctx.Page = laid.Count;
                    using (Ctx.G = XGraphics.FromPdfPage(page))
                    {
                        Ctx.G.DrawRectangle(new XSolidBrush(Ctx.Col(d.Bg)), 0, 0, d.Sz.W, d.Sz.H);
                        double hh = d.H.Height(w);
                        d.H.Paint(d.M, d.M, w, hh);
                        Ctx.Any = false;
                        done = d.C.Draw(d.M, d.M + hh, w, d.Sz.H - 2 * d.M - hh - fh, out _);
                    }
                }
            }
            Ctx.Total = laid.Count;
            for (int i = 0; i < laid.Count; i++)
            {
                var d = laid[i].D;
                Ctx.Page = i + 1;
                Ctx.Style = d.Style;
                using (Ctx.G = XGraphics.FromPdfPage(laid[i].Page, XGraphicsPdfPageOptions.Append))
                {
                    double w = d.Sz.W - 2 * d.M, fh = d.F.Height(w);
                    d.F.Paint(d.M, d.Sz.H - d.M - fh, w, fh);
                }
            }
            pdf.Save(filePath);
        }
    }

    public class PageDescriptor
    {
        internal PageSize Sz = PageSizes.A4;
        internal double M;
        internal string Bg = Colors.White;
        internal TextStyle Style = TextStyle.Default;
        internal readonly Slot H = new Slot(), F = new Slot();
        internal readonly Flow C = new Flow();

        public void Size(PageSize pageSize) => Sz = pageSize;
        public void Margin(float value, Unit unit = Unit.Point) => M = value * Ctx.K(unit);
        public void PageColor(string color) => Bg = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(TextStyle.Default);
        public IContainer Header() => H;
        public IContainer Content() => C;
        public IContainer Footer() => F;
    }

    public class ColumnDescriptor
    {
        internal double S;
        internal readonly List<Flow> Items = new List<Flow>();
        public void Spacing(float value, Unit unit = Unit.Point) => S = value * Ctx.K(unit);
        public IContainer Item() { var i = new Flow(); Items.Add(i); return i; }
    }

    public class RowDescriptor
    {
        internal double S;
        internal readonly List<(float Weight, Slot Box)> Items = new List<(float, Slot)>();
        public void Spacing(float value, Unit unit = Unit.Point) => S = value * Ctx.K(unit);
        public IContainer RelativeItem(float size = 1) { var i = new Slot(); Items.Add((size, i)); return i; }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal readonly List<(double Fixed, double Relative)> Cols = new List<(double, double)>();
        public void ConstantColumn(float width, Unit unit = Unit.Point) => Cols.Add((width * Ctx.K(unit), 0));
        public void RelativeColumn(float size = 1) => Cols.Add((0, size));
    }

    public class TableCellDescriptor
    {
        internal readonly List<CellSlot> Cells = new List<CellSlot>();
        public ITableCellContainer Cell() { var c = new CellSlot(); Cells.Add(c); return c; }
    }

    public class TableDescriptor : TableCellDescriptor
    {
        internal readonly TableColumnsDefinitionDescriptor Cols = new TableColumnsDefinitionDescriptor();
        internal readonly TableCellDescriptor Head = new TableCellDescriptor();
        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Cols);
        public void Header(Action<TableCellDescriptor> handler) => handler(Head);
    }

    public class TextDescriptor
    {
        internal readonly List<Func<string>> Parts = new List<Func<string>>();
        internal TextStyle St = TextStyle.Default;
        internal int? Align;
        public void Span(string text) => Parts.Add(() => text);
        public void CurrentPageNumber() => Parts.Add(() => Ctx.Page.ToString());
        public void TotalPages() => Parts.Add(() => Ctx.Total.ToString());
        public TextDescriptor FontSize(float value) { St = St.FontSize(value); return this; }
        public TextDescriptor SemiBold() { St = St.SemiBold(); return this; }
        public TextDescriptor Style(TextStyle style) { St = style; return this; }
        public TextDescriptor AlignCenter() { Align = 1; return this; }
        public TextDescriptor AlignRight() { Align = 2; return this; }
    }

    public static class ContainerExtensions
    {
        static T Put<T>(IContainer c, T e) where T : El { ((Slot)c).Child = e; return e; }

        public static void Column(this IContainer c, Action<ColumnDescriptor> handler) { var d = new ColumnDescriptor(); handler(d); Put(c, new ColumnEl(d)); }
        public static void Row(this IContainer c, Action<RowDescriptor> handler) { var d = new RowDescriptor(); handler(d); Put(c, new RowEl(d)); }
        public static void Table(this IContainer c, Action<TableDescriptor> handler) { var d = new TableDescriptor(); handler(d); Put(c, new TableEl(d)); }
        public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);
        public static IContainer Element(this IContainer c, Func<IContainer, IContainer> handler) => handler(c);
        public static IContainer ShowOnce(this IContainer c) => Put(c, new Once());
        public static IContainer PaddingRight(this IContainer c, float value, Unit unit = Unit.Point) => Put(c, new Pad { Right = value * Ctx.K(unit) });
        public static IContainer PaddingVertical(this IContainer c, float value, Unit unit = Unit.Point) => Put(c, new Pad { Top = value * Ctx.K(unit), Bottom = value * Ctx.K(unit) });
        public static IContainer BorderBottom(this IContainer c, float value, Unit unit = Unit.Point) => Put(c, new Border { W = value * Ctx.K(unit) });
        public static IContainer BorderColor(this IContainer c, string color) { ((Border)c).Ink = color; return c; }
        public static IContainer AlignTop(this IContainer c) => c; // content is placed at the top anyway
        public static IContainer AlignLeft(this IContainer c) => Put(c, new AlignSlot { A = 0 });
        public static IContainer AlignRight(this IContainer c) => Put(c, new AlignSlot { A = 2 });
        public static IContainer ScaleToFit(this IContainer c) => c; // images are already drawn to the width they get
        public static void Image(this IContainer c, string filePath) => Put(c, new ImgEl(XImage.FromFile(filePath)));
        public static TextDescriptor Text(this IContainer c, string text) { var d = new TextDescriptor(); d.Span(text); Put(c, new TextEl(d)); return d; }
        public static void Text(this IContainer c, Action<TextDescriptor> content) { var d = new TextDescriptor(); content(d); Put(c, new TextEl(d)); }
        public static ITableCellContainer ColumnSpan(this ITableCellContainer c, int columns) { ((CellSlot)c).Span = columns; return c; }
    }
}
