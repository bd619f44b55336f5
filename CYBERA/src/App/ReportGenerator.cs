/*
 * Renders a PDF report with QuestPDF: A4 pages with a first-page header of device details and an
 * optional logo, a parameter table, and a footer with page numbers. The constructor picks a logo
 * file once, based on Customize.ID, and keeps it in a static field. Each GeneratePdf or
 * GeneratePdfSafe call stores its PdfData in the static m_pdfData, writes the logo path into it
 * and builds the document; the compose callbacks read only from m_pdfData. The two entry points
 * differ only in the body table: ComposeGeneralTable lists ranges and defaults, and
 * ComposeParamTable lists values. Failures are logged, shown in a message box and returned as
 * false.
 */
using System;
using System.IO;
using System.Diagnostics;

using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Runtime.CompilerServices;
using CYBERA;

using System.Windows.Forms;
using App;
using Localization;

namespace App
{
    class ReportGenerator
    {        
        /// <summary>
        /// Static, so every instance uses the path set by the most recent constructor run; an empty
        /// value means the header draws no logo.
        /// </summary>
        static string logoPath = string.Empty;
        /// <summary>
        /// Static holder for the data of the document being generated; the compose callbacks read
        /// it instead of taking a parameter, so two generations must not overlap or one would draw
        /// the other's data.
        /// </summary>
        static PdfData m_pdfData;

        public ReportGenerator()
        {
            try
            {
                // QuestPDF needs a license type before it generates any document; the constructor
                // sets it, and the generate methods are instance methods, so it is always set
                // before they run.
                QuestPDF.Settings.License = LicenseType.Community;

                string customerId = Customize.ID;

                // Only two customer IDs select a logo, each a file next to the running executable;
                // any other ID leaves the report without a logo.
                if (customerId == StringTable.Gy())
                {
                    logoPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), StringTable.Sr());
                }
                else if (customerId == StringTable.gf())
                {
                    logoPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), StringTable.SS());
                }
                else
                {
                    logoPath = String.Empty;
                }

                // A configured file that does not exist is reset to empty, so the header's
                // non-empty check stops it from loading an absent image.
                if (!String.IsNullOrEmpty(logoPath))
                {
                    if (!File.Exists(logoPath))
                    {
                        logoPath = String.Empty;
                    }
                }

                Logger2.Debug(StringTable.Ss() + logoPath);


            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so construction completes and logoPath keeps
                // whatever value it had when the failure occurred.
                Logger2.Error( String.Format(StringTable.ST(), ex.Message, ex.InnerException));

                TalmeroMessageBox.Show(
                    String.Format(StringTable.St(), ex.Message, ex.InnerException), StringTable.SU(), MessageBoxButtons.OK, MessageBoxIcon.Error
                    );


            }



        }
 
        
        /// <summary>
        /// Builds the report with the general table and writes it to _pdfData.fileName; returns
        /// true only if building and writing finished without an exception.
        /// </summary>
        public bool GeneratePdf(PdfData _pdfData)
        {
            bool returnValue = false;

            try
            {
                // This must happen before Document.Create, because the header, content and footer
                // callbacks read m_pdfData rather than _pdfData.
                m_pdfData = _pdfData;

                // The header decides whether to draw a logo from logoFile, so the path resolved in
                // the constructor is copied in here and overrides any value the caller set.
                m_pdfData.logoFile = logoPath;

                // The layout callbacks run while GeneratePdf writes the file, so exceptions from
                // composing and from writing both reach the catch below.
                Document.Create(document =>
                {
                    document.Page(page =>
                    {
                        page.Size(PageSizes.A4);
                        page.Margin(1.5f, Unit.Centimetre);
                        page.PageColor(Colors.White);
                        page.DefaultTextStyle(x => x.FontSize(10));

                        // ShowOnce puts the header on the first page only; later pages start
                        // directly with the table, whose own header row repeats.
                        page.Header()
                            .ShowOnce()
                            .Element(ComposeHeader);

                        page.Content()
                            .Element(ComposeGeneralContent);

                        page.Footer()
                            .Element(ComposeFooter);

                    });
                })
                .GeneratePdf(m_pdfData.fileName);

                // Reached only if no exception was thrown, so a false return means the user has
                // already seen the error dialog.
                returnValue = true;
            }
            catch (Exception ex)
            {
                Logger2.Error(String.Format(StringTable.ST(), ex.Message, ex.InnerException));

                TalmeroMessageBox.Show(
                    String.Format(StringTable.St(), ex.Message, ex.InnerException), StringTable.SU(), MessageBoxButtons.OK, MessageBoxIcon.Error
                    );


            }

            // Written on both success and failure.
            Logger2.Debug(StringTable.Su());

            return returnValue;

        }

        
        

        /// <summary>
        /// Identical to GeneratePdf except that the body is ComposeParamContent, a five-column
        /// table that shows each item's value in place of its range and default.
        /// </summary>
        public bool GeneratePdfSafe(PdfData _pdfData)
        {
            bool returnValue = false;

            try
            {
                m_pdfData = _pdfData;

                m_pdfData.logoFile = logoPath;

                Document.Create(document =>
                {
                    document.Page(page =>
                    {
                        page.Size(PageSizes.A4);
                        page.Margin(1.5f, Unit.Centimetre);
                        page.PageColor(Colors.White);
                        page.DefaultTextStyle(x => x.FontSize(10));


                        page.Header()
                            .ShowOnce()
                            .Element(ComposeHeader);

                        // The only difference from GeneratePdf: the parameter table replaces the
                        // general table.
                        page.Content()
                            .Element(ComposeParamContent);
                        


                        page.Footer()
                            .Element(ComposeFooter);

                    });
                })
                .GeneratePdf(m_pdfData.fileName);

                returnValue = true;
            }
            catch (Exception ex)
            {
                Logger2.Error(String.Format(StringTable.ST(), ex.Message, ex.InnerException));

                TalmeroMessageBox.Show(
                    String.Format(StringTable.St(), ex.Message, ex.InnerException), StringTable.SU(), MessageBoxButtons.OK, MessageBoxIcon.Error
                    );


            }

            Logger2.Debug(StringTable.Su());

            return returnValue;

        }

       


        /// <summary>
        /// Lays out a label/value table beside an optional logo. With a logo, the row holds two
        /// equal relative items, so the table gets half the width. Without one, the table uses the
        /// full width.
        /// </summary>
        void ComposeHeader(IContainer container)
        {
            container.Column(column =>
            {
                column.Spacing(5, Unit.Millimetre);

                column.Item().Row(row =>
                {
                    row.Spacing(2, Unit.Millimetre);

                    row.RelativeItem()
                        .Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                // Labels take 30% of the table width and values take 70%, so each
                                // label/value pair fills exactly one row.
                                columns.RelativeColumn(30);
                                columns.RelativeColumn(70);
                            });

                            // The title spans both columns, so it takes a full row of its own
                            // above the pairs.
                            table.Header(cell =>
                            {
                                cell.Cell()
                                    .ColumnSpan(2)
                                    .Text(StringTable.wg())
                                    .FontSize(14)
                                    .SemiBold();

                            });

                            table.Cell()
                                .Text(StringTable.we()).SemiBold();

                            table.Cell()
                                .Text(m_pdfData.device);


                            table.Cell()
                                .Text(StringTable.wF())
                                .SemiBold();

                            // The firmware number and a separator come first only when a number
                            // exists; for example, an empty fwNumber with fwVersion "2.0" shows
                            // just "2.0".
                            string fwInfo = string.IsNullOrEmpty(m_pdfData.fwNumber) ? string.Empty : m_pdfData.fwNumber + StringTable.dR(); 
                            fwInfo += m_pdfData.fwVersion;

                            table.Cell()
                                .Text(fwInfo);


                            table.Cell()
                                .Text(StringTable.wf())
                                .SemiBold();

                            table.Cell()
                                .Text(m_pdfData.userLevel);

                            // The date pair is added only when a stamp exists; both cells go
                            // together so the two-column grid stays aligned.
                            if (!string.IsNullOrEmpty(m_pdfData.dateStamp))
                            {
                                table.Cell()
                                    .Text(StringTable.wG())
                                    .SemiBold();

                                table.Cell()
                                    .Text(m_pdfData.dateStamp);
                            }


                        });




                    if (!string.IsNullOrEmpty(m_pdfData.logoFile))
                    {
                        // ScaleToFit shrinks the image to the space beside the table, and AlignTop
                        // keeps it level with the title.
                        row.RelativeItem()
                                .AlignTop()
                                .ScaleToFit()
                                .Image(m_pdfData.logoFile);
                                
                    }

                });

            });
        }


        

        /// <summary>
        /// Wraps the general table with 3 mm of space above and below, keeping it off the header
        /// and the footer.
        /// </summary>
        void ComposeGeneralContent(IContainer container)
        {

            container.PaddingVertical(3, Unit.Millimetre).Column(column =>
            {

                column.Item().Element(ComposeGeneralTable);

            });
        }


        /// <summary>
        /// Same wrapper as ComposeGeneralContent, but it holds the parameter table.
        /// </summary>
        void ComposeParamContent(IContainer container)
        {

            container.PaddingVertical(3, Unit.Millimetre).Column(column =>
            {

                column.Item().Element(ComposeParamTable);

            });
        }


        /// <summary>
        /// Shared data-cell look: a thin light-grey line under each cell, 2 pt of vertical padding
        /// and 1 mm of gap on the right, so neighbouring columns do not touch.
        /// </summary>
        IContainer BasicCellStyle(IContainer container)
        {
            return container
                .PaddingRight(1, Unit.Millimetre)
                .BorderBottom(0.5f, Unit.Point)
                .BorderColor(Colors.Grey.Lighten2)
                .PaddingVertical(2, Unit.Point);
        }


        /// <summary>
        /// Five columns, and each item adds exactly five cells; QuestPDF fills cells row by row, so
        /// adding or dropping a cell per item would shift every later row.
        /// </summary>
        void ComposeParamTable(IContainer container)
        {
            var headerStyle = TextStyle.Default.FontSize(10).SemiBold();

            container.Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(20, Unit.Millimetre);
                    // On A4 with 1.5 cm margins the content is 180 mm wide; the fixed columns
                    // total 102 mm, so the name column gets the remaining 78 mm.
                    columns.RelativeColumn(1);                    
                    columns.ConstantColumn(12, Unit.Millimetre);
                    columns.ConstantColumn(10, Unit.Millimetre);
                    columns.ConstantColumn(60, Unit.Millimetre);
                });

                table.Header(header =>
                {
                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.oi())
                        .Style(headerStyle).AlignCenter();

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.gr())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wi())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wJ())
                        .Style(headerStyle).AlignCenter();

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.gS())
                        .Style(headerStyle);
                });


                // paramList order is the row order; an empty list leaves only the repeated header
                // row.
                foreach (var it in m_pdfData.paramList)
                {
                    // Group headlines draw their address and name in the semibold header style so
                    // they stand out as section titles; the other three cells look the same as
                    // normal rows.
                    if (it.dType == DType.GroupHeadline)
                    {
                        table.Cell().Element(BasicCellStyle).Text(it.adr).Style(headerStyle).AlignRight();
                        table.Cell().Element(BasicCellStyle).Text(it.name).Style(headerStyle);
                    }
                    else
                    {
                        table.Cell().Element(BasicCellStyle).Text(it.adr).AlignRight();
                        table.Cell().Element(BasicCellStyle).Text(it.name);
                    }
                    
                    table.Cell().Element(BasicCellStyle).Text(it.dataType);
                    table.Cell().Element(BasicCellStyle).Text(it.rdwr).AlignCenter();
                    table.Cell().Element(BasicCellStyle).Text(it.value);
                }

            });
        }


        /// <summary>
        /// Six columns: address, name, data type, access, range and default. Every path through the
        /// loop below adds exactly six cells per item, keeping rows aligned.
        /// </summary>
        void ComposeGeneralTable(IContainer container)
        {
            var headerStyle = TextStyle.Default.FontSize(10).Bold();

            container.Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(17, Unit.Millimetre);
                    // The fixed columns total 119 mm, so within the 180 mm A4 content width the
                    // name column gets 61 mm.
                    columns.RelativeColumn(1);
                    columns.ConstantColumn(12, Unit.Millimetre);
                    columns.ConstantColumn(10, Unit.Millimetre);
                    columns.ConstantColumn(40, Unit.Millimetre);
                    columns.ConstantColumn(40, Unit.Millimetre);
                   
                });

                table.Header(header =>
                {
                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wK())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.gr())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wi())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wJ())
                        .Style(headerStyle).AlignCenter();

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wk())
                        .Style(headerStyle);

                    header.Cell().BorderBottom(1, Unit.Point).PaddingRight(1, Unit.Millimetre)
                        .Text(StringTable.wL())
                        .Style(headerStyle);

                });




                foreach (var it in m_pdfData.paramList)
                {
                    if (it.dType == DType.GroupHeadline)
                    {
                        table.Cell().Element(BasicCellStyle).Text(it.adr).Style(headerStyle);
                        table.Cell().Element(BasicCellStyle).Text(it.name).Style(headerStyle);
                    }
                    else
                    {
                        table.Cell().Element(BasicCellStyle).Text(it.adr);
                        table.Cell().Element(BasicCellStyle).Text(it.name);
                    }
                    
                    table.Cell().Element(BasicCellStyle).Text(it.dataType);
                    table.Cell().Element(BasicCellStyle).Text(it.rdwr).AlignCenter();
                    // Filled only from an enum entry or a range item's default; if it stays empty,
                    // the last cell shows the placeholder.
                    string def = string.Empty;

                    if (it.dType == DType.Enum)
                    {
                        string enumStr = string.Empty;

                        // Each entry is followed by the separator. If several entries contain the
                        // default as a substring, the last one wins: with default "1" and entries
                        // "1" and "10", def becomes "10".
                        foreach (var enumItem in it.enumStr)
                        {
                            if (!string.IsNullOrEmpty(it.defaultValue))
                            {
                                if (enumItem.Contains(it.defaultValue))
                                {
                                    def = enumItem;
                                }
                            }

                            enumStr += enumItem + StringTable.StringSlot141();
                        }

                        // TrimEnd removes only trailing white-space, so this cleans the end of the
                        // list only as far as the separator ends in white-space.
                        enumStr = enumStr.TrimEnd();
                        table.Cell().Element(BasicCellStyle).Text(enumStr);
                    }
                    else if (it.min.Length > 0)
                    {
                        // Items with a non-empty min show "min, separator, max" as their range,
                        // and the default shows exactly as given.
                        string enumStr = it.min + StringTable.wj() + it.max;

                        if (!string.IsNullOrEmpty(it.defaultValue))
                        {
                            def = it.defaultValue;
                        }



                        table.Cell().Element(BasicCellStyle).Text(enumStr);
                    }
                    else
                    {
                        // Items that are neither enums nor ranges get the placeholder here. def
                        // stays empty, so their default cell also shows the placeholder, even when
                        // defaultValue is set.
                        table.Cell().Element(BasicCellStyle).Text(StringTable.StringSlot016());
                    }

                    if (!string.IsNullOrEmpty(def))
                    {
                        table.Cell().Element(BasicCellStyle).Text(def);
                    }
                    else
                    {
                        table.Cell().Element(BasicCellStyle).Text(StringTable.StringSlot016());
                    }

                }

            });
        }


        /// <summary>
        /// A 3:1 row, with placeholder text on the left and page numbering on the right, drawn on
        /// every page.
        /// </summary>
        void ComposeFooter(IContainer container)
        {
            container.Row(footer =>
            {
                footer.Spacing(2, Unit.Millimetre);
                footer.RelativeItem(3).AlignLeft().Text(StringTable.StringSlot016());
                footer.RelativeItem(1)
                    .AlignRight()
                    .Text(text =>
                    {
                        // The current page and total page numbers are filled in by QuestPDF at
                        // render time, between the two fixed text pieces.
                        text.Span(StringTable.wH());
                        text.CurrentPageNumber();
                        text.Span(StringTable.wh());
                        text.TotalPages();
                    });


            });

        }        

    }
}
